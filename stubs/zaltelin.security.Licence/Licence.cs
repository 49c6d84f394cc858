// Stand-in for zaltelin.security.Licence, the outside licence-key library (not in the tree).
// It ALWAYS REFUSES: no key is valid and no licence data can be read from any key.
// The licence check in LicenceService and in the token handlers stays in force.
namespace zaltelin.security;

public static class Licence
{
    public static string ApplicationCode { get; set; }
    public static int ApplicationVersion { get; set; }
    public static string NIP { get; set; }
    public static string Key { get; set; }

    public static bool IsGoodApp() => true;
    public static bool IsValidKey() => false;
    public static DateTime GetExpireDate() => throw Refused();
    public static int GetUserNumber() => throw Refused();
    public static bool IsDemo() => throw Refused();

    static InvalidOperationException Refused() => new("Klucz licencji nie może zostać odczytany (stand-in biblioteki licencji: każdy klucz jest odrzucany)");
}
