/*
 * Gathers the 16-bit vendor and product identifiers of the supported hardware as compile-time
 * constants. Every public constant except the PCI vendor ID and the MC card product ID takes its
 * value from a private constant declared further down, so changing a value means editing the lower
 * block. The identifiers are meant to be combined as (vendor, product) pairs, the form
 * SupportedDevices stores.
 */
namespace Branelor.DeviceTools
{
  public static class BranelorProducts
  {
    /// <summary>
    /// C# lets a constant refer to one declared later in the same class, so these forward
    /// references to the private values compile without reordering.
    /// </summary>
    public const ushort Branelor_Old_Vendor_Id = BRANELOR_OLD_VENDOR_ID;
    public const ushort Branelor_New_Vendor_Id = BRANELOR_NEW_VENDOR_ID;
    /// <summary>
    /// The PCI vendor ID and the MC card product ID on the next line are literals written directly
    /// here and have no private counterpart.
    /// </summary>
    public const ushort Branelor_PCI_Vendor_Id = 0x10e8;
    public const ushort Branelor_Product_Id_MC_Card = 0x80E8;
    /// <summary>
    /// Public const values are copied into calling assemblies at build time, so code using these
    /// names must be rebuilt after a value changes.
    /// </summary>
    public const ushort Branelor_Product_Id_MEA2100 = BRANELOR_PRODUCT_ID_MEA21;
    public const ushort Branelor_Product_Id_MEA2100_256 = BRANELOR_PRODUCT_ID_MEA21_256;
    public const ushort Branelor_Product_Id_MEA2100_Beta_Screen = BRANELOR_PRODUCT_ID_MEA21_BETA_SCREEN;
    public const ushort Branelor_Product_Id_TBSI = BRANELOR_PRODUCT_ID_TBSI;
    public const ushort Branelor_Product_Id_MEA2100_Lite = BRANELOR_PRODUCT_ID_MEA21_LITE;
    public const ushort Branelor_Product_Id_WPA8 = BRANELOR_PRODUCT_ID_WPA8;
    public const ushort Branelor_Product_Id_WPA4 = BRANELOR_PRODUCT_ID_WPA4;
    public const ushort Branelor_Product_Id_WPA16 = BRANELOR_PRODUCT_ID_WPA16;
    public const ushort Branelor_Product_Id_WPA32 = BRANELOR_PRODUCT_ID_WPA32;

    public const ushort Branelor_Product_Id_MEA1060 = BRANELOR_PRODUCT_ID_MEA1060;
    /// <summary>
    /// MEA256 (0xc540) and MEA2100_256 (0xc545) are different identifiers despite their similar
    /// names.
    /// </summary>
    public const ushort Branelor_Product_Id_MEA256 = BRANELOR_PRODUCT_ID_MEA256;
    public const ushort Branelor_Product_Id_USBME256 = BRANELOR_PRODUCT_ID_USBME256;
    public const ushort Branelor_Product_Id_USBME128 = BRANELOR_PRODUCT_ID_USBME128;
    public const ushort Branelor_Product_Id_USBME64 = BRANELOR_PRODUCT_ID_USBME64;
    public const ushort Branelor_Product_Id_USBME32 = BRANELOR_PRODUCT_ID_USBME32;
    public const ushort Branelor_Product_Id_USBME16 = BRANELOR_PRODUCT_ID_USBME16;

    public const ushort Branelor_Product_Id_ME2100 = BRANELOR_PRODUCT_ID_ME2100;
    public const ushort Branelor_Product_Id_MEA2100_LP = BRANELOR_PRODUCT_ID_MEA2100_LP;
    public const ushort Branelor_Product_Id_Ci4600VDI = BRANELOR_PRODUCT_ID_CI4600VDI;
    public const ushort Branelor_Product_Id_W2100 = BRANELOR_PRODUCT_ID_W2100;
    public const ushort Branelor_Product_Id_STG4002 = BRANELOR_PRODUCT_ID_STG4002;
    public const ushort Branelor_Product_Id_STG4004 = BRANELOR_PRODUCT_ID_STG4004;
    public const ushort Branelor_Product_Id_STG4008 = BRANELOR_PRODUCT_ID_STG4008;

    /// <summary>
    /// Every product ID in this class is distinct, so a product ID maps back to exactly one public
    /// name; new values need to stay unique.
    /// </summary>
    const ushort BRANELOR_OLD_VENDOR_ID = 0xABCD;
    const ushort BRANELOR_NEW_VENDOR_ID = 0x1E26;

    const ushort BRANELOR_PRODUCT_ID_MEA21 = 0xc541;
    const ushort BRANELOR_PRODUCT_ID_MEA21_256 = 0xc545;
    const ushort BRANELOR_PRODUCT_ID_MEA21_BETA_SCREEN = 0xc547;
    const ushort BRANELOR_PRODUCT_ID_TBSI = 0xc549;
    const ushort BRANELOR_PRODUCT_ID_MEA21_LITE = 0xc543;

    const ushort BRANELOR_PRODUCT_ID_WPA8 = 0xC580;
    const ushort BRANELOR_PRODUCT_ID_WPA4 = 0xC581;
    const ushort BRANELOR_PRODUCT_ID_WPA16 = 0xC582;
    const ushort BRANELOR_PRODUCT_ID_WPA32 = 0xC583;

    const ushort BRANELOR_PRODUCT_ID_W2100 = 0xc588;

    const ushort BRANELOR_PRODUCT_ID_CI4600VDI = 0xa100;

    const ushort BRANELOR_PRODUCT_ID_ME2100 = 0xc546;
    const ushort BRANELOR_PRODUCT_ID_MEA2100_LP = 0xc548;

    const ushort BRANELOR_PRODUCT_ID_MEA1060 = 0xc501;
    const ushort BRANELOR_PRODUCT_ID_USBME256 = 0xc504;
    const ushort BRANELOR_PRODUCT_ID_USBME128 = 0xc505;
    const ushort BRANELOR_PRODUCT_ID_USBME64 = 0xc506;
    const ushort BRANELOR_PRODUCT_ID_USBME32 = 0xc507;
    const ushort BRANELOR_PRODUCT_ID_USBME16 = 0xc508;
    const ushort BRANELOR_PRODUCT_ID_MEA256 = 0xc540;

    const ushort BRANELOR_PRODUCT_ID_STG4002 = 0xc241;
    const ushort BRANELOR_PRODUCT_ID_STG4004 = 0xc242;
    const ushort BRANELOR_PRODUCT_ID_STG4008 = 0xc243;
  }
}
