namespace WBP_Home.Class
{
    /// <summary>
    /// 心跳不整類型
    /// </summary>
    public enum ArrhythmiaEnum
    {
        noArr,
        PAD,
        AFIB,
    }
}
