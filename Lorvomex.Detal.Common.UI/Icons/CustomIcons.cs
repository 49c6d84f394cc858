/*
 * Holds SVG fragments as string constants, each being only the inner content of an svg element,
 * with no svg wrapper of its own. Many entries are a single path. Colored variants wrap a base
 * path in a g element with a fill, and a few entries join two paths. All of them are const, so
 * every concatenation is resolved at compile time. Changing a base constant therefore changes
 * every variant built from it in the same build, e.g. editing Close also changes Cross and
 * RedCross.
 */
namespace Lorvomex.Detal.Common.UI.Icons;

// Ikony SVG (zawartość <svg viewBox="0 0 24 24">) używane przez ekrany: MudIcon/MudIconButton/StartIcon/AdornmentIcon.
public static class CustomIcons
{
    public const string ChevronDown = "<path d=\"M16.59 8.59 12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>";
    /// <summary>
    /// A g fill wrapper colors the inner path without editing its data; RedCross, GreenInfo,
    /// BluePlus, BlueMinus and RedTrashCan follow the same pattern.
    /// </summary>
    public const string ChevronDownDark = "<g fill=\"#212121\">" + ChevronDown + "</g>";
    public const string ChevronLeft = "<path d=\"M15.41 7.41 14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
    public const string ChevronRight = "<path d=\"M10 6 8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
    public const string Close = "<path d=\"M19 6.41 17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    /// <summary>
    /// Same string as Close, so both names always render identically.
    /// </summary>
    public const string Cross = Close;
    /// <summary>
    /// Builds on Close rather than Cross; both hold the same text, so the result is the same.
    /// </summary>
    public const string RedCross = "<g fill=\"#E53935\">" + Close + "</g>";
    public const string Check = "<path d=\"M9 16.17 4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";
    public const string Info = "<path d=\"M12 2a10 10 0 1 0 0 20 10 10 0 0 0 0-20zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
    public const string GreenInfo = "<g fill=\"#43A047\">" + Info + "</g>";
    public const string Error = "<path d=\"M12 2a10 10 0 1 0 0 20 10 10 0 0 0 0-20zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z\"/>";
    public const string Warrning = "<path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    public const string ExclamationMark = "<path d=\"M11 4h2v11h-2zm0 13h2v3h-2z\"/>";
    public const string Copy = "<path d=\"M16 1H4a2 2 0 0 0-2 2v14h2V3h12V1zm3 4H8a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h11a2 2 0 0 0 2-2V7a2 2 0 0 0-2-2zm0 16H8V7h11v14z\"/>";
    public const string Edit = "<path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04a1 1 0 0 0 0-1.41l-2.34-2.34a1 1 0 0 0-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    public const string Plus = "<path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    public const string Minus = "<path d=\"M19 13H5v-2h14v2z\"/>";
    /// <summary>
    /// BluePlus and BlueMinus use the same fill, so the pair stays matched only if both are edited
    /// together.
    /// </summary>
    public const string BluePlus = "<g fill=\"#1E63D6\">" + Plus + "</g>";
    public const string BlueMinus = "<g fill=\"#1E63D6\">" + Minus + "</g>";
    public const string PlusInCircle = "<path d=\"M12 2a10 10 0 1 0 0 20 10 10 0 0 0 0-20zm5 11h-4v4h-2v-4H7v-2h4V7h2v4h4v2z\"/>";
    public const string TrashCan = "<path d=\"M6 19a2 2 0 0 0 2 2h8a2 2 0 0 0 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    public const string RedTrashCan = "<g fill=\"#E53935\">" + TrashCan + "</g>";
    public const string Settings = "<path d=\"M12 8a4 4 0 1 0 0 8 4 4 0 0 0 0-8zm8.6 2.5-2.1-.4-.6-1.5 1.2-1.8-2-2-1.8 1.2-1.5-.6L13.5 3h-3l-.4 2.1-1.5.6-1.8-1.2-2 2 1.2 1.8-.6 1.5-2.1.4v3l2.1.4.6 1.5-1.2 1.8 2 2 1.8-1.2 1.5.6.4 2.1h3l.4-2.1 1.5-.6 1.8 1.2 2-2-1.2-1.8.6-1.5 2.1-.4v-3z\"/>";
    public const string SettingsAdjust = "<path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>";
    public const string ShoppingCart = "<path d=\"M7 18a2 2 0 1 0 0 4 2 2 0 0 0 0-4zM1 2v2h2l3.6 7.59-1.35 2.45A2 2 0 0 0 7 17h12v-2H7.42l1.1-2h7.45a2 2 0 0 0 1.75-1.03L21 5H5.21l-.94-3H1zm16 16a2 2 0 1 0 0 4 2 2 0 0 0 0-4z\"/>";
    public const string ShoppingTag = "<path d=\"M21.41 11.58l-9-9A2 2 0 0 0 11 2H4a2 2 0 0 0-2 2v7c0 .55.22 1.05.59 1.42l9 9a2 2 0 0 0 2.82 0l7-7a2 2 0 0 0 0-2.84zM5.5 7a1.5 1.5 0 1 1 0-3 1.5 1.5 0 0 1 0 3z\"/>";
    public const string Lock = "<path d=\"M18 8h-1V6A5 5 0 0 0 7 6v2H6a2 2 0 0 0-2 2v10a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V10a2 2 0 0 0-2-2zm-6 9a2 2 0 1 1 0-4 2 2 0 0 1 0 4zm3.1-9H8.9V6a3.1 3.1 0 0 1 6.2 0v2z\"/>";
    public const string Logout = "<path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h8v-2H4V5z\"/>";
    public const string User = "<path d=\"M12 12a4 4 0 1 0 0-8 4 4 0 0 0 0 8zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    public const string GiftCard = "<path d=\"M20 6h-2.18A3 3 0 0 0 12 3.35 3 3 0 0 0 6.18 6H4a2 2 0 0 0-2 2v11a2 2 0 0 0 2 2h16a2 2 0 0 0 2-2V8a2 2 0 0 0-2-2zm0 13H4v-2h16v2zm0-5H4V8h5.08L7 10.83 8.62 12 12 7.4 15.38 12 17 10.83 14.92 8H20v6z\"/>";
    public const string BankCard = "<path d=\"M20 4H4a2 2 0 0 0-2 2v12a2 2 0 0 0 2 2h16a2 2 0 0 0 2-2V6a2 2 0 0 0-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";
    /// <summary>
    /// Appends a second path after the full BankCard path, so both shapes are drawn in one icon and
    /// any change to BankCard carries over.
    /// </summary>
    public const string BankCardAdd = BankCard + "<path d=\"M15 14h2v-1h1v2h-1v1h-2z\"/>";
    public const string Banknote = "<path d=\"M19 14V6a2 2 0 0 0-2-2H3a2 2 0 0 0-2 2v8a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2zm-9-1a3 3 0 1 1 0-6 3 3 0 0 1 0 6zm13-6v11a2 2 0 0 1-2 2H4v-2h17V7h2z\"/>";
    public const string CoinDollar = "<path d=\"M12 2a10 10 0 1 0 0 20 10 10 0 0 0 0-20zm1.4 16.1V20h-2.7v-1.9c-1.7-.4-3.2-1.5-3.3-3.4h2c.1 1 .8 1.9 2.6 1.9 2 0 2.4-1 2.4-1.6 0-.8-.4-1.6-2.7-2.1-2.5-.6-4.2-1.6-4.2-3.7 0-1.7 1.4-2.8 3.1-3.2V4h2.7v2c1.9.4 2.8 1.9 2.9 3.4h-2c-.1-1.1-.6-1.9-2.2-1.9-1.5 0-2.4.7-2.4 1.6 0 .8.7 1.4 2.7 1.9s4.2 1.4 4.2 3.9c0 1.8-1.4 2.8-3.1 3.2z\"/>";
    public const string Wallet = "<path d=\"M21 18v1a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h14a2 2 0 0 1 2 2v1h-9a2 2 0 0 0-2 2v8a2 2 0 0 0 2 2h9zm-9-2h10V8H12v8zm4-2.5a1.5 1.5 0 1 1 0-3 1.5 1.5 0 0 1 0 3z\"/>";
    public const string CouponDiscount = "<path d=\"M7.5 11a3.5 3.5 0 1 0 0-7 3.5 3.5 0 0 0 0 7zm9 2a3.5 3.5 0 1 0 0 7 3.5 3.5 0 0 0 0-7zM4 18.58 18.59 4l1.41 1.41L5.42 20z\"/>";
    public const string FileAdd = "<path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8l-6-6zm2 14h-3v3h-2v-3H8v-2h3v-3h2v3h3v2zm-3-7V3.5L18.5 9H13z\"/>";
    public const string FileChartColumn24 = "<path d=\"M19 3H5a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2V5a2 2 0 0 0-2-2zM9 17H7v-7h2v7zm4 0h-2V7h2v10zm4 0h-2v-4h2v4z\"/>";
    public const string Calculator24 = "<path d=\"M19 3H5a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2V5a2 2 0 0 0-2-2zM6 7h5v1.5H6V7zm5.5 9h-2v2H8v-2H6v-1.5h2v-2h1.5v2h2V16zm6.5 1.2h-5v-1.5h5v1.5zm0-2.5h-5v-1.5h5v1.5zm0-6.2h-5V7h5v1.5z\"/>";
    public const string Image = "<path d=\"M21 19V5a2 2 0 0 0-2-2H5a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2zM8.5 13.5l2.5 3 3.5-4.5 4.5 6H5l3.5-4.5z\"/>";
    public const string Scan = "<path d=\"M2 2h5v2H4v3H2V2zm15 0h5v5h-2V4h-3V2zM2 17h2v3h3v2H2v-5zm18 0h2v5h-5v-2h3v-3zM6 6h2v12H6zm3 0h1v12H9zm2 0h2v12h-2zm3 0h1v12h-1zm2 0h2v12h-2z\"/>";
    /// <summary>
    /// Two paths: a filled shape plus a separate stroked line with its own color and width, which
    /// is not affected by a fill set on the whole icon.
    /// </summary>
    public const string ScaleOff = "<path d=\"M14 11V8c4.56-.58 8-3.1 8-6H2c0 2.9 3.44 5.42 8 6v3c-3.68.73-8 3.61-8 11h20c0-7.39-4.32-10.27-8-11z\"/><path d=\"M3 3 21 21\" stroke=\"#E53935\" stroke-width=\"2\"/>";
}
