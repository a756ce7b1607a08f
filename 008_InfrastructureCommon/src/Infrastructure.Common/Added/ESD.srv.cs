namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Interfaces.ESDDeviceID by how the fiscal signing is done: in house is the Malawi EIS (ESDDevice.MRA_EIS), which
    /// BelraBex signs itself (BelraBex.ESD.Malawi) and which alone refuses an invoice without ESD line items
    /// (ESDHasNoLineItems, TablesController.TableHasNoESDLineItems).
    /// </summary>
    public enum ESD
    {
        InHouse = ESDDevice.MRA_EIS,
    }
}
