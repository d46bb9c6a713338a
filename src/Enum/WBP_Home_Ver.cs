/*
 * Model identifiers numbered 0 to 5 implicitly, with BT014 fixed at 50.
 */
namespace WBP_Home.Enum
{
    public enum WBP_Home_Ver
    {
        none,
        BT011,//1,
        WN001,//2,
        BT012,//3,
        WN002,//4,
        WN004,//5,
        BT014 = 50,
    }
}
