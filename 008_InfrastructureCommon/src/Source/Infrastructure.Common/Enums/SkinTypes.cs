namespace Infrastructure.Common.Enums
{
    public enum SkinTypes
    {
        Skin1 = 1
    }
}
