/// <summary>
/// Compile-time build description strings, with the base revision also stored as separate Div and
/// Mod parts.
/// </summary>
struct VersionInfo
{
    public const string SvnVersion = "99787";
    public const string Hostname = "PC-BUILD-01";
    public const string SvnBaseVersion = "99787";
    public const string SvnBaseVersionDiv = "99";
    public const string SvnBaseVersionMod = "787";
    public const string Descr = "PC-BUILD-01 / vs2017 / 99787";
}
