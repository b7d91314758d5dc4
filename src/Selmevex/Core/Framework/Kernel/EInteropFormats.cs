namespace Selmevex.Core.Framework.Kernel
{
    /// <summary>
    /// The formats the translation library reads.
    /// </summary>
    public enum EInteropFormats
    {
        STEPFileFormat,
        IGES,
        VDAFileFormat,
        CATIA_V4,
        CATIA_V5,
        UGFileFormat,
        PROEFileFormat,
        SLD12,
        UG_INVENTOR12_PART,
    }
}
