namespace RaltaTec.ZenlaToCore
{
    public enum WordInfoState
    {
        normal,
        requied,
        locked,
        generated
    }
}
