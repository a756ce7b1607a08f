namespace Infrastructure.Common.Enums
{
    public enum SkinTypes
    {
        Skin1 = 1,
        // no number in the code: the next free ones, in this order
        HOTELLIER = 2,
        SkinV3 = 3,
        LordaliaFit = 4,
    }
}
