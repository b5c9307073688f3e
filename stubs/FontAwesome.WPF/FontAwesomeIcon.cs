// Stand-in for FontAwesome.WPF (made for the old .NET Framework): the icon enum. Each member's value
// is the glyph's code point in the FontAwesome font; Description, IconId and IconCategory carry the
// display name, the CSS id and the categories. The table is the program's own icon catalogue
// (013_DorsaTiaApp/src/Helpers/FontAwesomeKatalog.cs).

using System.ComponentModel;

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None = 0,

        [Description("Glass")]
        [IconId("glass")]
        [IconCategory("Web Application Icons")]
        Glass = 0xF000,

        [Description("Music")]
        [IconId("music")]
        [IconCategory("Web Application Icons")]
        Music = 0xF001,

        [Description("Search")]
        [IconId("search")]
        [IconCategory("Web Application Icons")]
        Search = 0xF002,

        [Description("Envelope Outlined")]
        [IconId("envelope-o")]
        [IconCategory("Web Application Icons")]
        EnvelopeOutline = 0xF003,

        [Description("Heart")]
        [IconId("heart")]
        [IconCategory("Medical Icons")]
        [IconCategory("Web Application Icons")]
        Heart = 0xF004,

        [Description("Star")]
        [IconId("star")]
        [IconCategory("Web Application Icons")]
        Star = 0xF005,

        [Description("Star Outlined")]
        [IconId("star-o")]
        [IconCategory("Web Application Icons")]
        StarOutline = 0xF006,

        [Description("User")]
        [IconId("user")]
        [IconCategory("Web Application Icons")]
        User = 0xF007,

        [Description("Film")]
        [IconId("film")]
        [IconCategory("Web Application Icons")]
        Film = 0xF008,

        [Description("th-large")]
        [IconId("th-large")]
        [IconCategory("Text Editor Icons")]
        ThLarge = 0xF009,

        [Description("th")]
        [IconId("th")]
        [IconCategory("Text Editor Icons")]
        Th = 0xF00A,

        [Description("th-list")]
        [IconId("th-list")]
        [IconCategory("Text Editor Icons")]
        ThList = 0xF00B,

        [Description("Check")]
        [IconId("check")]
        [IconCategory("Web Application Icons")]
        Check = 0xF00C,

        [Description("Times")]
        [IconId("times")]
        [IconCategory("Web Application Icons")]
        Times = 0xF00D,

        [Description("Search Plus")]
        [IconId("search-plus")]
        [IconCategory("Web Application Icons")]
        SearchPlus = 0xF00E,

        [Description("Search Minus")]
        [IconId("search-minus")]
        [IconCategory("Web Application Icons")]
        SearchMinus = 0xF010,

        [Description("Power Off")]
        [IconId("power-off")]
        [IconCategory("Web Application Icons")]
        PowerOff = 0xF011,

        [Description("signal")]
        [IconId("signal")]
        [IconCategory("Web Application Icons")]
        Signal = 0xF012,

        [Description("cog")]
        [IconId("cog")]
        [IconCategory("Spinner Icons")]
        [IconCategory("Web Application Icons")]
        Cog = 0xF013,

        [Description("Trash Outlined")]
        [IconId("trash-o")]
        [IconCategory("Web Application Icons")]
        TrashOutline = 0xF014,

        [Description("home")]
        [IconId("home")]
        [IconCategory("Web Application Icons")]
        Home = 0xF015,

        [Description("File Outlined")]
        [IconId("file-o")]
        [IconCategory("Text Editor Icons")]
        [IconCategory("File Type Icons")]
        FileOutline = 0xF016,

        [Description("Clock Outlined")]
        [IconId("clock-o")]
        [IconCategory("Web Application Icons")]
        ClockOutline = 0xF017,

        [Description("road")]
        [IconId("road")]
        [IconCategory("Web Application Icons")]
        Road = 0xF018,

        [Description("Download")]
        [IconId("download")]
        [IconCategory("Web Application Icons")]
        Download = 0xF019,

        [Description("Arrow Circle Outlined Down")]
        [IconId("arrow-circle-o-down")]
        [IconCategory("Directional Icons")]
        ArrowCircleOutlineDown = 0xF01A,

        [Description("Arrow Circle Outlined Up")]
        [IconId("arrow-circle-o-up")]
        [IconCategory("Directional Icons")]
        ArrowCircleOutlineUp = 0xF01B,

        [Description("inbox")]
        [IconId("inbox")]
        [IconCategory("Web Application Icons")]
        Inbox = 0xF01C,

        [Description("Play Circle Outlined")]
        [IconId("play-circle-o")]
        [IconCategory("Video Player Icons")]
        PlayCircleOutline = 0xF01D,

        [Description("Repeat")]
        [IconId("repeat")]
        [IconCategory("Text Editor Icons")]
        Repeat = 0xF01E,

        [Description("refresh")]
        [IconId("refresh")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Spinner Icons")]
        Refresh = 0xF021,

        [Description("list-alt")]
        [IconId("list-alt")]
        [IconCategory("Text Editor Icons")]
        ListAlt = 0xF022,

        [Description("lock")]
        [IconId("lock")]
        [IconCategory("Web Application Icons")]
        Lock = 0xF023,

        [Description("flag")]
        [IconId("flag")]
        [IconCategory("Web Application Icons")]
        Flag = 0xF024,

        [Description("headphones")]
        [IconId("headphones")]
        [IconCategory("Web Application Icons")]
        Headphones = 0xF025,

        [Description("volume-off")]
        [IconId("volume-off")]
        [IconCategory("Web Application Icons")]
        VolumeOff = 0xF026,

        [Description("volume-down")]
        [IconId("volume-down")]
        [IconCategory("Web Application Icons")]
        VolumeDown = 0xF027,

        [Description("volume-up")]
        [IconId("volume-up")]
        [IconCategory("Web Application Icons")]
        VolumeUp = 0xF028,

        [Description("qrcode")]
        [IconId("qrcode")]
        [IconCategory("Web Application Icons")]
        Qrcode = 0xF029,

        [Description("barcode")]
        [IconId("barcode")]
        [IconCategory("Web Application Icons")]
        Barcode = 0xF02A,

        [Description("tag")]
        [IconId("tag")]
        [IconCategory("Web Application Icons")]
        Tag = 0xF02B,

        [Description("tags")]
        [IconId("tags")]
        [IconCategory("Web Application Icons")]
        Tags = 0xF02C,

        [Description("book")]
        [IconId("book")]
        [IconCategory("Web Application Icons")]
        Book = 0xF02D,

        [Description("bookmark")]
        [IconId("bookmark")]
        [IconCategory("Web Application Icons")]
        Bookmark = 0xF02E,

        [Description("print")]
        [IconId("print")]
        [IconCategory("Web Application Icons")]
        Print = 0xF02F,

        [Description("camera")]
        [IconId("camera")]
        [IconCategory("Web Application Icons")]
        Camera = 0xF030,

        [Description("font")]
        [IconId("font")]
        [IconCategory("Text Editor Icons")]
        Font = 0xF031,

        [Description("bold")]
        [IconId("bold")]
        [IconCategory("Text Editor Icons")]
        Bold = 0xF032,

        [Description("italic")]
        [IconId("italic")]
        [IconCategory("Text Editor Icons")]
        Italic = 0xF033,

        [Description("text-height")]
        [IconId("text-height")]
        [IconCategory("Text Editor Icons")]
        TextHeight = 0xF034,

        [Description("text-width")]
        [IconId("text-width")]
        [IconCategory("Text Editor Icons")]
        TextWidth = 0xF035,

        [Description("align-left")]
        [IconId("align-left")]
        [IconCategory("Text Editor Icons")]
        AlignLeft = 0xF036,

        [Description("align-center")]
        [IconId("align-center")]
        [IconCategory("Text Editor Icons")]
        AlignCenter = 0xF037,

        [Description("align-right")]
        [IconId("align-right")]
        [IconCategory("Text Editor Icons")]
        AlignRight = 0xF038,

        [Description("align-justify")]
        [IconId("align-justify")]
        [IconCategory("Text Editor Icons")]
        AlignJustify = 0xF039,

        [Description("list")]
        [IconId("list")]
        [IconCategory("Text Editor Icons")]
        List = 0xF03A,

        [Description("Outdent")]
        [IconId("outdent")]
        [IconCategory("Text Editor Icons")]
        Outdent = 0xF03B,

        [Description("Indent")]
        [IconId("indent")]
        [IconCategory("Text Editor Icons")]
        Indent = 0xF03C,

        [Description("Video Camera")]
        [IconId("video-camera")]
        [IconCategory("Web Application Icons")]
        VideoCamera = 0xF03D,

        [Description("Picture Outlined")]
        [IconId("picture-o")]
        [IconCategory("Web Application Icons")]
        PictureOutline = 0xF03E,

        [Description("pencil")]
        [IconId("pencil")]
        [IconCategory("Web Application Icons")]
        Pencil = 0xF040,

        [Description("map-marker")]
        [IconId("map-marker")]
        [IconCategory("Web Application Icons")]
        MapMarker = 0xF041,

        [Description("adjust")]
        [IconId("adjust")]
        [IconCategory("Web Application Icons")]
        Adjust = 0xF042,

        [Description("tint")]
        [IconId("tint")]
        [IconCategory("Web Application Icons")]
        Tint = 0xF043,

        [Description("Pencil Square Outlined")]
        [IconId("pencil-square-o")]
        [IconCategory("Web Application Icons")]
        PencilSquareOutline = 0xF044,

        [Description("Share Square Outlined")]
        [IconId("share-square-o")]
        [IconCategory("Web Application Icons")]
        ShareSquareOutline = 0xF045,

        [Description("Check Square Outlined")]
        [IconId("check-square-o")]
        [IconCategory("Form Control Icons")]
        [IconCategory("Web Application Icons")]
        CheckSquareOutline = 0xF046,

        [Description("Arrows")]
        [IconId("arrows")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Directional Icons")]
        Arrows = 0xF047,

        [Description("step-backward")]
        [IconId("step-backward")]
        [IconCategory("Video Player Icons")]
        StepBackward = 0xF048,

        [Description("fast-backward")]
        [IconId("fast-backward")]
        [IconCategory("Video Player Icons")]
        FastBackward = 0xF049,

        [Description("backward")]
        [IconId("backward")]
        [IconCategory("Video Player Icons")]
        Backward = 0xF04A,

        [Description("play")]
        [IconId("play")]
        [IconCategory("Video Player Icons")]
        Play = 0xF04B,

        [Description("pause")]
        [IconId("pause")]
        [IconCategory("Video Player Icons")]
        Pause = 0xF04C,

        [Description("stop")]
        [IconId("stop")]
        [IconCategory("Video Player Icons")]
        Stop = 0xF04D,

        [Description("forward")]
        [IconId("forward")]
        [IconCategory("Video Player Icons")]
        Forward = 0xF04E,

        [Description("fast-forward")]
        [IconId("fast-forward")]
        [IconCategory("Video Player Icons")]
        FastForward = 0xF050,

        [Description("step-forward")]
        [IconId("step-forward")]
        [IconCategory("Video Player Icons")]
        StepForward = 0xF051,

        [Description("eject")]
        [IconId("eject")]
        [IconCategory("Video Player Icons")]
        Eject = 0xF052,

        [Description("chevron-left")]
        [IconId("chevron-left")]
        [IconCategory("Directional Icons")]
        ChevronLeft = 0xF053,

        [Description("chevron-right")]
        [IconId("chevron-right")]
        [IconCategory("Directional Icons")]
        ChevronRight = 0xF054,

        [Description("Plus Circle")]
        [IconId("plus-circle")]
        [IconCategory("Web Application Icons")]
        PlusCircle = 0xF055,

        [Description("Minus Circle")]
        [IconId("minus-circle")]
        [IconCategory("Web Application Icons")]
        MinusCircle = 0xF056,

        [Description("Times Circle")]
        [IconId("times-circle")]
        [IconCategory("Web Application Icons")]
        TimesCircle = 0xF057,

        [Description("Check Circle")]
        [IconId("check-circle")]
        [IconCategory("Web Application Icons")]
        CheckCircle = 0xF058,

        [Description("Question Circle")]
        [IconId("question-circle")]
        [IconCategory("Web Application Icons")]
        QuestionCircle = 0xF059,

        [Description("Info Circle")]
        [IconId("info-circle")]
        [IconCategory("Web Application Icons")]
        InfoCircle = 0xF05A,

        [Description("Crosshairs")]
        [IconId("crosshairs")]
        [IconCategory("Web Application Icons")]
        Crosshairs = 0xF05B,

        [Description("Times Circle Outlined")]
        [IconId("times-circle-o")]
        [IconCategory("Web Application Icons")]
        TimesCircleOutline = 0xF05C,

        [Description("Check Circle Outlined")]
        [IconId("check-circle-o")]
        [IconCategory("Web Application Icons")]
        CheckCircleOutline = 0xF05D,

        [Description("ban")]
        [IconId("ban")]
        [IconCategory("Web Application Icons")]
        Ban = 0xF05E,

        [Description("arrow-left")]
        [IconId("arrow-left")]
        [IconCategory("Directional Icons")]
        ArrowLeft = 0xF060,

        [Description("arrow-right")]
        [IconId("arrow-right")]
        [IconCategory("Directional Icons")]
        ArrowRight = 0xF061,

        [Description("arrow-up")]
        [IconId("arrow-up")]
        [IconCategory("Directional Icons")]
        ArrowUp = 0xF062,

        [Description("arrow-down")]
        [IconId("arrow-down")]
        [IconCategory("Directional Icons")]
        ArrowDown = 0xF063,

        [Description("Share")]
        [IconId("share")]
        [IconCategory("Web Application Icons")]
        Share = 0xF064,

        [Description("Expand")]
        [IconId("expand")]
        [IconCategory("Video Player Icons")]
        Expand = 0xF065,

        [Description("Compress")]
        [IconId("compress")]
        [IconCategory("Video Player Icons")]
        Compress = 0xF066,

        [Description("plus")]
        [IconId("plus")]
        [IconCategory("Web Application Icons")]
        Plus = 0xF067,

        [Description("minus")]
        [IconId("minus")]
        [IconCategory("Web Application Icons")]
        Minus = 0xF068,

        [Description("asterisk")]
        [IconId("asterisk")]
        [IconCategory("Web Application Icons")]
        Asterisk = 0xF069,

        [Description("Exclamation Circle")]
        [IconId("exclamation-circle")]
        [IconCategory("Web Application Icons")]
        ExclamationCircle = 0xF06A,

        [Description("gift")]
        [IconId("gift")]
        [IconCategory("Web Application Icons")]
        Gift = 0xF06B,

        [Description("leaf")]
        [IconId("leaf")]
        [IconCategory("Web Application Icons")]
        Leaf = 0xF06C,

        [Description("fire")]
        [IconId("fire")]
        [IconCategory("Web Application Icons")]
        Fire = 0xF06D,

        [Description("Eye")]
        [IconId("eye")]
        [IconCategory("Web Application Icons")]
        Eye = 0xF06E,

        [Description("Eye Slash")]
        [IconId("eye-slash")]
        [IconCategory("Web Application Icons")]
        EyeSlash = 0xF070,

        [Description("Exclamation Triangle")]
        [IconId("exclamation-triangle")]
        [IconCategory("Web Application Icons")]
        ExclamationTriangle = 0xF071,

        [Description("plane")]
        [IconId("plane")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        Plane = 0xF072,

        [Description("calendar")]
        [IconId("calendar")]
        [IconCategory("Web Application Icons")]
        Calendar = 0xF073,

        [Description("random")]
        [IconId("random")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Video Player Icons")]
        Random = 0xF074,

        [Description("comment")]
        [IconId("comment")]
        [IconCategory("Web Application Icons")]
        Comment = 0xF075,

        [Description("magnet")]
        [IconId("magnet")]
        [IconCategory("Web Application Icons")]
        Magnet = 0xF076,

        [Description("chevron-up")]
        [IconId("chevron-up")]
        [IconCategory("Directional Icons")]
        ChevronUp = 0xF077,

        [Description("chevron-down")]
        [IconId("chevron-down")]
        [IconCategory("Directional Icons")]
        ChevronDown = 0xF078,

        [Description("retweet")]
        [IconId("retweet")]
        [IconCategory("Web Application Icons")]
        Retweet = 0xF079,

        [Description("shopping-cart")]
        [IconId("shopping-cart")]
        [IconCategory("Web Application Icons")]
        ShoppingCart = 0xF07A,

        [Description("Folder")]
        [IconId("folder")]
        [IconCategory("Web Application Icons")]
        Folder = 0xF07B,

        [Description("Folder Open")]
        [IconId("folder-open")]
        [IconCategory("Web Application Icons")]
        FolderOpen = 0xF07C,

        [Description("Arrows Vertical")]
        [IconId("arrows-v")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Directional Icons")]
        ArrowsV = 0xF07D,

        [Description("Arrows Horizontal")]
        [IconId("arrows-h")]
        [IconCategory("Directional Icons")]
        [IconCategory("Web Application Icons")]
        ArrowsH = 0xF07E,

        [Description("Bar Chart")]
        [IconId("bar-chart")]
        [IconCategory("Chart Icons")]
        [IconCategory("Web Application Icons")]
        BarChart = 0xF080,

        [Description("Twitter Square")]
        [IconId("twitter-square")]
        [IconCategory("Brand Icons")]
        TwitterSquare = 0xF081,

        [Description("Facebook Square")]
        [IconId("facebook-square")]
        [IconCategory("Brand Icons")]
        FacebookSquare = 0xF082,

        [Description("camera-retro")]
        [IconId("camera-retro")]
        [IconCategory("Web Application Icons")]
        CameraRetro = 0xF083,

        [Description("key")]
        [IconId("key")]
        [IconCategory("Web Application Icons")]
        Key = 0xF084,

        [Description("cogs")]
        [IconId("cogs")]
        [IconCategory("Web Application Icons")]
        Cogs = 0xF085,

        [Description("comments")]
        [IconId("comments")]
        [IconCategory("Web Application Icons")]
        Comments = 0xF086,

        [Description("Thumbs Up Outlined")]
        [IconId("thumbs-o-up")]
        [IconCategory("Hand Icons")]
        [IconCategory("Web Application Icons")]
        ThumbsOutlineUp = 0xF087,

        [Description("Thumbs Down Outlined")]
        [IconId("thumbs-o-down")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Hand Icons")]
        ThumbsOutlineDown = 0xF088,

        [Description("star-half")]
        [IconId("star-half")]
        [IconCategory("Web Application Icons")]
        StarHalf = 0xF089,

        [Description("Heart Outlined")]
        [IconId("heart-o")]
        [IconCategory("Medical Icons")]
        [IconCategory("Web Application Icons")]
        HeartOutline = 0xF08A,

        [Description("Sign Out")]
        [IconId("sign-out")]
        [IconCategory("Web Application Icons")]
        SignOut = 0xF08B,

        [Description("LinkedIn Square")]
        [IconId("linkedin-square")]
        [IconCategory("Brand Icons")]
        LinkedinSquare = 0xF08C,

        [Description("Thumb Tack")]
        [IconId("thumb-tack")]
        [IconCategory("Web Application Icons")]
        ThumbTack = 0xF08D,

        [Description("External Link")]
        [IconId("external-link")]
        [IconCategory("Web Application Icons")]
        ExternalLink = 0xF08E,

        [Description("Sign In")]
        [IconId("sign-in")]
        [IconCategory("Web Application Icons")]
        SignIn = 0xF090,

        [Description("trophy")]
        [IconId("trophy")]
        [IconCategory("Web Application Icons")]
        Trophy = 0xF091,

        [Description("GitHub Square")]
        [IconId("github-square")]
        [IconCategory("Brand Icons")]
        GithubSquare = 0xF092,

        [Description("Upload")]
        [IconId("upload")]
        [IconCategory("Web Application Icons")]
        Upload = 0xF093,

        [Description("Lemon Outlined")]
        [IconId("lemon-o")]
        [IconCategory("Web Application Icons")]
        LemonOutline = 0xF094,

        [Description("Phone")]
        [IconId("phone")]
        [IconCategory("Web Application Icons")]
        Phone = 0xF095,

        [Description("Square Outlined")]
        [IconId("square-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        SquareOutline = 0xF096,

        [Description("Bookmark Outlined")]
        [IconId("bookmark-o")]
        [IconCategory("Web Application Icons")]
        BookmarkOutline = 0xF097,

        [Description("Phone Square")]
        [IconId("phone-square")]
        [IconCategory("Web Application Icons")]
        PhoneSquare = 0xF098,

        [Description("Twitter")]
        [IconId("twitter")]
        [IconCategory("Brand Icons")]
        Twitter = 0xF099,

        [Description("Facebook")]
        [IconId("facebook")]
        [IconCategory("Brand Icons")]
        Facebook = 0xF09A,

        [Description("GitHub")]
        [IconId("github")]
        [IconCategory("Brand Icons")]
        Github = 0xF09B,

        [Description("unlock")]
        [IconId("unlock")]
        [IconCategory("Web Application Icons")]
        Unlock = 0xF09C,

        [Description("credit-card")]
        [IconId("credit-card")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Payment Icons")]
        CreditCard = 0xF09D,

        [Description("rss")]
        [IconId("rss")]
        [IconCategory("Web Application Icons")]
        Rss = 0xF09E,

        [Description("HDD")]
        [IconId("hdd-o")]
        [IconCategory("Web Application Icons")]
        HddOutline = 0xF0A0,

        [Description("bullhorn")]
        [IconId("bullhorn")]
        [IconCategory("Web Application Icons")]
        Bullhorn = 0xF0A1,

        [Description("Bell Outlined")]
        [IconId("bell-o")]
        [IconCategory("Web Application Icons")]
        BellOutline = 0xF0A2,

        [Description("certificate")]
        [IconId("certificate")]
        [IconCategory("Web Application Icons")]
        Certificate = 0xF0A3,

        [Description("Hand Outlined Right")]
        [IconId("hand-o-right")]
        [IconCategory("Directional Icons")]
        [IconCategory("Hand Icons")]
        HandOutlineRight = 0xF0A4,

        [Description("Hand Outlined Left")]
        [IconId("hand-o-left")]
        [IconCategory("Directional Icons")]
        [IconCategory("Hand Icons")]
        HandOutlineLeft = 0xF0A5,

        [Description("Hand Outlined Up")]
        [IconId("hand-o-up")]
        [IconCategory("Hand Icons")]
        [IconCategory("Directional Icons")]
        HandOutlineUp = 0xF0A6,

        [Description("Hand Outlined Down")]
        [IconId("hand-o-down")]
        [IconCategory("Directional Icons")]
        [IconCategory("Hand Icons")]
        HandOutlineDown = 0xF0A7,

        [Description("Arrow Circle Left")]
        [IconId("arrow-circle-left")]
        [IconCategory("Directional Icons")]
        ArrowCircleLeft = 0xF0A8,

        [Description("Arrow Circle Right")]
        [IconId("arrow-circle-right")]
        [IconCategory("Directional Icons")]
        ArrowCircleRight = 0xF0A9,

        [Description("Arrow Circle Up")]
        [IconId("arrow-circle-up")]
        [IconCategory("Directional Icons")]
        ArrowCircleUp = 0xF0AA,

        [Description("Arrow Circle Down")]
        [IconId("arrow-circle-down")]
        [IconCategory("Directional Icons")]
        ArrowCircleDown = 0xF0AB,

        [Description("Globe")]
        [IconId("globe")]
        [IconCategory("Web Application Icons")]
        Globe = 0xF0AC,

        [Description("Wrench")]
        [IconId("wrench")]
        [IconCategory("Web Application Icons")]
        Wrench = 0xF0AD,

        [Description("Tasks")]
        [IconId("tasks")]
        [IconCategory("Web Application Icons")]
        Tasks = 0xF0AE,

        [Description("Filter")]
        [IconId("filter")]
        [IconCategory("Web Application Icons")]
        Filter = 0xF0B0,

        [Description("Briefcase")]
        [IconId("briefcase")]
        [IconCategory("Web Application Icons")]
        Briefcase = 0xF0B1,

        [Description("Arrows Alt")]
        [IconId("arrows-alt")]
        [IconCategory("Video Player Icons")]
        [IconCategory("Directional Icons")]
        ArrowsAlt = 0xF0B2,

        [Description("Users")]
        [IconId("users")]
        [IconCategory("Web Application Icons")]
        Users = 0xF0C0,

        [Description("Link")]
        [IconId("link")]
        [IconCategory("Text Editor Icons")]
        Link = 0xF0C1,

        [Description("Cloud")]
        [IconId("cloud")]
        [IconCategory("Web Application Icons")]
        Cloud = 0xF0C2,

        [Description("Flask")]
        [IconId("flask")]
        [IconCategory("Web Application Icons")]
        Flask = 0xF0C3,

        [Description("Scissors")]
        [IconId("scissors")]
        [IconCategory("Text Editor Icons")]
        Scissors = 0xF0C4,

        [Description("Files Outlined")]
        [IconId("files-o")]
        [IconCategory("Text Editor Icons")]
        FilesOutline = 0xF0C5,

        [Description("Paperclip")]
        [IconId("paperclip")]
        [IconCategory("Text Editor Icons")]
        Paperclip = 0xF0C6,

        [Description("Floppy Outlined")]
        [IconId("floppy-o")]
        [IconCategory("Text Editor Icons")]
        FloppyOutline = 0xF0C7,

        [Description("Square")]
        [IconId("square")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        Square = 0xF0C8,

        [Description("Bars")]
        [IconId("bars")]
        [IconCategory("Web Application Icons")]
        Bars = 0xF0C9,

        [Description("list-ul")]
        [IconId("list-ul")]
        [IconCategory("Text Editor Icons")]
        ListUl = 0xF0CA,

        [Description("list-ol")]
        [IconId("list-ol")]
        [IconCategory("Text Editor Icons")]
        ListOl = 0xF0CB,

        [Description("Strikethrough")]
        [IconId("strikethrough")]
        [IconCategory("Text Editor Icons")]
        Strikethrough = 0xF0CC,

        [Description("Underline")]
        [IconId("underline")]
        [IconCategory("Text Editor Icons")]
        Underline = 0xF0CD,

        [Description("table")]
        [IconId("table")]
        [IconCategory("Text Editor Icons")]
        Table = 0xF0CE,

        [Description("magic")]
        [IconId("magic")]
        [IconCategory("Web Application Icons")]
        Magic = 0xF0D0,

        [Description("truck")]
        [IconId("truck")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        Truck = 0xF0D1,

        [Description("Pinterest")]
        [IconId("pinterest")]
        [IconCategory("Brand Icons")]
        Pinterest = 0xF0D2,

        [Description("Pinterest Square")]
        [IconId("pinterest-square")]
        [IconCategory("Brand Icons")]
        PinterestSquare = 0xF0D3,

        [Description("Google Plus Square")]
        [IconId("google-plus-square")]
        [IconCategory("Brand Icons")]
        GooglePlusSquare = 0xF0D4,

        [Description("Google Plus")]
        [IconId("google-plus")]
        [IconCategory("Brand Icons")]
        GooglePlus = 0xF0D5,

        [Description("Money")]
        [IconId("money")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Currency Icons")]
        Money = 0xF0D6,

        [Description("Caret Down")]
        [IconId("caret-down")]
        [IconCategory("Directional Icons")]
        CaretDown = 0xF0D7,

        [Description("Caret Up")]
        [IconId("caret-up")]
        [IconCategory("Directional Icons")]
        CaretUp = 0xF0D8,

        [Description("Caret Left")]
        [IconId("caret-left")]
        [IconCategory("Directional Icons")]
        CaretLeft = 0xF0D9,

        [Description("Caret Right")]
        [IconId("caret-right")]
        [IconCategory("Directional Icons")]
        CaretRight = 0xF0DA,

        [Description("Columns")]
        [IconId("columns")]
        [IconCategory("Text Editor Icons")]
        Columns = 0xF0DB,

        [Description("Sort")]
        [IconId("sort")]
        [IconCategory("Web Application Icons")]
        Sort = 0xF0DC,

        [Description("Sort Descending")]
        [IconId("sort-desc")]
        [IconCategory("Web Application Icons")]
        SortDesc = 0xF0DD,

        [Description("Sort Ascending")]
        [IconId("sort-asc")]
        [IconCategory("Web Application Icons")]
        SortAsc = 0xF0DE,

        [Description("Envelope")]
        [IconId("envelope")]
        [IconCategory("Web Application Icons")]
        Envelope = 0xF0E0,

        [Description("LinkedIn")]
        [IconId("linkedin")]
        [IconCategory("Brand Icons")]
        Linkedin = 0xF0E1,

        [Description("Undo")]
        [IconId("undo")]
        [IconCategory("Text Editor Icons")]
        Undo = 0xF0E2,

        [Description("Gavel")]
        [IconId("gavel")]
        [IconCategory("Web Application Icons")]
        Gavel = 0xF0E3,

        [Description("Tachometer")]
        [IconId("tachometer")]
        [IconCategory("Web Application Icons")]
        Tachometer = 0xF0E4,

        [Description("comment-o")]
        [IconId("comment-o")]
        [IconCategory("Web Application Icons")]
        CommentOutline = 0xF0E5,

        [Description("comments-o")]
        [IconId("comments-o")]
        [IconCategory("Web Application Icons")]
        CommentsOutline = 0xF0E6,

        [Description("Lightning Bolt")]
        [IconId("bolt")]
        [IconCategory("Web Application Icons")]
        Bolt = 0xF0E7,

        [Description("Sitemap")]
        [IconId("sitemap")]
        [IconCategory("Web Application Icons")]
        Sitemap = 0xF0E8,

        [Description("Umbrella")]
        [IconId("umbrella")]
        [IconCategory("Web Application Icons")]
        Umbrella = 0xF0E9,

        [Description("Clipboard")]
        [IconId("clipboard")]
        [IconCategory("Text Editor Icons")]
        Clipboard = 0xF0EA,

        [Description("Lightbulb Outlined")]
        [IconId("lightbulb-o")]
        [IconCategory("Web Application Icons")]
        LightbulbOutline = 0xF0EB,

        [Description("Exchange")]
        [IconId("exchange")]
        [IconCategory("Directional Icons")]
        [IconCategory("Web Application Icons")]
        Exchange = 0xF0EC,

        [Description("Cloud Download")]
        [IconId("cloud-download")]
        [IconCategory("Web Application Icons")]
        CloudDownload = 0xF0ED,

        [Description("Cloud Upload")]
        [IconId("cloud-upload")]
        [IconCategory("Web Application Icons")]
        CloudUpload = 0xF0EE,

        [Description("user-md")]
        [IconId("user-md")]
        [IconCategory("Medical Icons")]
        UserMd = 0xF0F0,

        [Description("Stethoscope")]
        [IconId("stethoscope")]
        [IconCategory("Medical Icons")]
        Stethoscope = 0xF0F1,

        [Description("Suitcase")]
        [IconId("suitcase")]
        [IconCategory("Web Application Icons")]
        Suitcase = 0xF0F2,

        [Description("bell")]
        [IconId("bell")]
        [IconCategory("Web Application Icons")]
        Bell = 0xF0F3,

        [Description("Coffee")]
        [IconId("coffee")]
        [IconCategory("Web Application Icons")]
        Coffee = 0xF0F4,

        [Description("Cutlery")]
        [IconId("cutlery")]
        [IconCategory("Web Application Icons")]
        Cutlery = 0xF0F5,

        [Description("File Text Outlined")]
        [IconId("file-text-o")]
        [IconCategory("File Type Icons")]
        [IconCategory("Text Editor Icons")]
        FileTextOutline = 0xF0F6,

        [Description("Building Outlined")]
        [IconId("building-o")]
        [IconCategory("Web Application Icons")]
        BuildingOutline = 0xF0F7,

        [Description("hospital Outlined")]
        [IconId("hospital-o")]
        [IconCategory("Medical Icons")]
        HospitalOutline = 0xF0F8,

        [Description("ambulance")]
        [IconId("ambulance")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Medical Icons")]
        Ambulance = 0xF0F9,

        [Description("medkit")]
        [IconId("medkit")]
        [IconCategory("Medical Icons")]
        Medkit = 0xF0FA,

        [Description("fighter-jet")]
        [IconId("fighter-jet")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Web Application Icons")]
        FighterJet = 0xF0FB,

        [Description("beer")]
        [IconId("beer")]
        [IconCategory("Web Application Icons")]
        Beer = 0xF0FC,

        [Description("H Square")]
        [IconId("h-square")]
        [IconCategory("Medical Icons")]
        HSquare = 0xF0FD,

        [Description("Plus Square")]
        [IconId("plus-square")]
        [IconCategory("Medical Icons")]
        [IconCategory("Form Control Icons")]
        [IconCategory("Web Application Icons")]
        PlusSquare = 0xF0FE,

        [Description("Angle Double Left")]
        [IconId("angle-double-left")]
        [IconCategory("Directional Icons")]
        AngleDoubleLeft = 0xF100,

        [Description("Angle Double Right")]
        [IconId("angle-double-right")]
        [IconCategory("Directional Icons")]
        AngleDoubleRight = 0xF101,

        [Description("Angle Double Up")]
        [IconId("angle-double-up")]
        [IconCategory("Directional Icons")]
        AngleDoubleUp = 0xF102,

        [Description("Angle Double Down")]
        [IconId("angle-double-down")]
        [IconCategory("Directional Icons")]
        AngleDoubleDown = 0xF103,

        [Description("angle-left")]
        [IconId("angle-left")]
        [IconCategory("Directional Icons")]
        AngleLeft = 0xF104,

        [Description("angle-right")]
        [IconId("angle-right")]
        [IconCategory("Directional Icons")]
        AngleRight = 0xF105,

        [Description("angle-up")]
        [IconId("angle-up")]
        [IconCategory("Directional Icons")]
        AngleUp = 0xF106,

        [Description("angle-down")]
        [IconId("angle-down")]
        [IconCategory("Directional Icons")]
        AngleDown = 0xF107,

        [Description("Desktop")]
        [IconId("desktop")]
        [IconCategory("Web Application Icons")]
        Desktop = 0xF108,

        [Description("Laptop")]
        [IconId("laptop")]
        [IconCategory("Web Application Icons")]
        Laptop = 0xF109,

        [Description("tablet")]
        [IconId("tablet")]
        [IconCategory("Web Application Icons")]
        Tablet = 0xF10A,

        [Description("Mobile Phone")]
        [IconId("mobile")]
        [IconCategory("Web Application Icons")]
        Mobile = 0xF10B,

        [Description("Circle Outlined")]
        [IconId("circle-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        CircleOutline = 0xF10C,

        [Description("quote-left")]
        [IconId("quote-left")]
        [IconCategory("Web Application Icons")]
        QuoteLeft = 0xF10D,

        [Description("quote-right")]
        [IconId("quote-right")]
        [IconCategory("Web Application Icons")]
        QuoteRight = 0xF10E,

        [Description("Spinner")]
        [IconId("spinner")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Spinner Icons")]
        Spinner = 0xF110,

        [Description("Circle")]
        [IconId("circle")]
        [IconCategory("Form Control Icons")]
        [IconCategory("Web Application Icons")]
        Circle = 0xF111,

        [Description("Reply")]
        [IconId("reply")]
        [IconCategory("Web Application Icons")]
        Reply = 0xF112,

        [Description("GitHub Alt")]
        [IconId("github-alt")]
        [IconCategory("Brand Icons")]
        GithubAlt = 0xF113,

        [Description("Folder Outlined")]
        [IconId("folder-o")]
        [IconCategory("Web Application Icons")]
        FolderOutline = 0xF114,

        [Description("Folder Open Outlined")]
        [IconId("folder-open-o")]
        [IconCategory("Web Application Icons")]
        FolderOutlinepenOutline = 0xF115,

        [Description("Smile Outlined")]
        [IconId("smile-o")]
        [IconCategory("Web Application Icons")]
        SmileOutline = 0xF118,

        [Description("Frown Outlined")]
        [IconId("frown-o")]
        [IconCategory("Web Application Icons")]
        FrownOutline = 0xF119,

        [Description("Meh Outlined")]
        [IconId("meh-o")]
        [IconCategory("Web Application Icons")]
        MehOutline = 0xF11A,

        [Description("Gamepad")]
        [IconId("gamepad")]
        [IconCategory("Web Application Icons")]
        Gamepad = 0xF11B,

        [Description("Keyboard Outlined")]
        [IconId("keyboard-o")]
        [IconCategory("Web Application Icons")]
        KeyboardOutline = 0xF11C,

        [Description("Flag Outlined")]
        [IconId("flag-o")]
        [IconCategory("Web Application Icons")]
        FlagOutline = 0xF11D,

        [Description("flag-checkered")]
        [IconId("flag-checkered")]
        [IconCategory("Web Application Icons")]
        FlagCheckered = 0xF11E,

        [Description("Terminal")]
        [IconId("terminal")]
        [IconCategory("Web Application Icons")]
        Terminal = 0xF120,

        [Description("Code")]
        [IconId("code")]
        [IconCategory("Web Application Icons")]
        Code = 0xF121,

        [Description("reply-all")]
        [IconId("reply-all")]
        [IconCategory("Web Application Icons")]
        ReplyAll = 0xF122,

        [Description("Star Half Outlined")]
        [IconId("star-half-o")]
        [IconCategory("Web Application Icons")]
        StarHalfOutline = 0xF123,

        [Description("location-arrow")]
        [IconId("location-arrow")]
        [IconCategory("Web Application Icons")]
        LocationArrow = 0xF124,

        [Description("crop")]
        [IconId("crop")]
        [IconCategory("Web Application Icons")]
        Crop = 0xF125,

        [Description("code-fork")]
        [IconId("code-fork")]
        [IconCategory("Web Application Icons")]
        CodeFork = 0xF126,

        [Description("Chain Broken")]
        [IconId("chain-broken")]
        [IconCategory("Text Editor Icons")]
        ChainBroken = 0xF127,

        [Description("Question")]
        [IconId("question")]
        [IconCategory("Web Application Icons")]
        Question = 0xF128,

        [Description("Info")]
        [IconId("info")]
        [IconCategory("Web Application Icons")]
        Info = 0xF129,

        [Description("exclamation")]
        [IconId("exclamation")]
        [IconCategory("Web Application Icons")]
        Exclamation = 0xF12A,

        [Description("superscript")]
        [IconId("superscript")]
        [IconCategory("Text Editor Icons")]
        Superscript = 0xF12B,

        [Description("subscript")]
        [IconId("subscript")]
        [IconCategory("Text Editor Icons")]
        Subscript = 0xF12C,

        [Description("eraser")]
        [IconId("eraser")]
        [IconCategory("Text Editor Icons")]
        [IconCategory("Web Application Icons")]
        Eraser = 0xF12D,

        [Description("Puzzle Piece")]
        [IconId("puzzle-piece")]
        [IconCategory("Web Application Icons")]
        PuzzlePiece = 0xF12E,

        [Description("microphone")]
        [IconId("microphone")]
        [IconCategory("Web Application Icons")]
        Microphone = 0xF130,

        [Description("Microphone Slash")]
        [IconId("microphone-slash")]
        [IconCategory("Web Application Icons")]
        MicrophoneSlash = 0xF131,

        [Description("shield")]
        [IconId("shield")]
        [IconCategory("Web Application Icons")]
        Shield = 0xF132,

        [Description("calendar-o")]
        [IconId("calendar-o")]
        [IconCategory("Web Application Icons")]
        CalendarOutline = 0xF133,

        [Description("fire-extinguisher")]
        [IconId("fire-extinguisher")]
        [IconCategory("Web Application Icons")]
        FireExtinguisher = 0xF134,

        [Description("rocket")]
        [IconId("rocket")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        Rocket = 0xF135,

        [Description("MaxCDN")]
        [IconId("maxcdn")]
        [IconCategory("Brand Icons")]
        Maxcdn = 0xF136,

        [Description("Chevron Circle Left")]
        [IconId("chevron-circle-left")]
        [IconCategory("Directional Icons")]
        ChevronCircleLeft = 0xF137,

        [Description("Chevron Circle Right")]
        [IconId("chevron-circle-right")]
        [IconCategory("Directional Icons")]
        ChevronCircleRight = 0xF138,

        [Description("Chevron Circle Up")]
        [IconId("chevron-circle-up")]
        [IconCategory("Directional Icons")]
        ChevronCircleUp = 0xF139,

        [Description("Chevron Circle Down")]
        [IconId("chevron-circle-down")]
        [IconCategory("Directional Icons")]
        ChevronCircleDown = 0xF13A,

        [Description("HTML 5 Logo")]
        [IconId("html5")]
        [IconCategory("Brand Icons")]
        Html5 = 0xF13B,

        [Description("CSS 3 Logo")]
        [IconId("css3")]
        [IconCategory("Brand Icons")]
        Css3 = 0xF13C,

        [Description("Anchor")]
        [IconId("anchor")]
        [IconCategory("Web Application Icons")]
        Anchor = 0xF13D,

        [Description("Unlock Alt")]
        [IconId("unlock-alt")]
        [IconCategory("Web Application Icons")]
        UnlockAlt = 0xF13E,

        [Description("Bullseye")]
        [IconId("bullseye")]
        [IconCategory("Web Application Icons")]
        Bullseye = 0xF140,

        [Description("Ellipsis Horizontal")]
        [IconId("ellipsis-h")]
        [IconCategory("Web Application Icons")]
        EllipsisH = 0xF141,

        [Description("Ellipsis Vertical")]
        [IconId("ellipsis-v")]
        [IconCategory("Web Application Icons")]
        EllipsisV = 0xF142,

        [Description("RSS Square")]
        [IconId("rss-square")]
        [IconCategory("Web Application Icons")]
        RssSquare = 0xF143,

        [Description("Play Circle")]
        [IconId("play-circle")]
        [IconCategory("Video Player Icons")]
        PlayCircle = 0xF144,

        [Description("Ticket")]
        [IconId("ticket")]
        [IconCategory("Web Application Icons")]
        Ticket = 0xF145,

        [Description("Minus Square")]
        [IconId("minus-square")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        MinusSquare = 0xF146,

        [Description("Minus Square Outlined")]
        [IconId("minus-square-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        MinusSquareOutline = 0xF147,

        [Description("Level Up")]
        [IconId("level-up")]
        [IconCategory("Web Application Icons")]
        LevelUp = 0xF148,

        [Description("Level Down")]
        [IconId("level-down")]
        [IconCategory("Web Application Icons")]
        LevelDown = 0xF149,

        [Description("Check Square")]
        [IconId("check-square")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        CheckSquare = 0xF14A,

        [Description("Pencil Square")]
        [IconId("pencil-square")]
        [IconCategory("Web Application Icons")]
        PencilSquare = 0xF14B,

        [Description("External Link Square")]
        [IconId("external-link-square")]
        [IconCategory("Web Application Icons")]
        ExternalLinkSquare = 0xF14C,

        [Description("Share Square")]
        [IconId("share-square")]
        [IconCategory("Web Application Icons")]
        ShareSquare = 0xF14D,

        [Description("Compass")]
        [IconId("compass")]
        [IconCategory("Web Application Icons")]
        Compass = 0xF14E,

        [Description("Caret Square Outlined Down")]
        [IconId("caret-square-o-down")]
        [IconCategory("Directional Icons")]
        [IconCategory("Web Application Icons")]
        CaretSquareOutlineDown = 0xF150,

        [Description("Caret Square Outlined Up")]
        [IconId("caret-square-o-up")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Directional Icons")]
        CaretSquareOutlineUp = 0xF151,

        [Description("Caret Square Outlined Right")]
        [IconId("caret-square-o-right")]
        [IconCategory("Directional Icons")]
        [IconCategory("Web Application Icons")]
        CaretSquareOutlineRight = 0xF152,

        [Description("Euro (EUR)")]
        [IconId("eur")]
        [IconCategory("Currency Icons")]
        Eur = 0xF153,

        [Description("GBP")]
        [IconId("gbp")]
        [IconCategory("Currency Icons")]
        Gbp = 0xF154,

        [Description("US Dollar")]
        [IconId("usd")]
        [IconCategory("Currency Icons")]
        Usd = 0xF155,

        [Description("Indian Rupee (INR)")]
        [IconId("inr")]
        [IconCategory("Currency Icons")]
        Inr = 0xF156,

        [Description("Japanese Yen (JPY)")]
        [IconId("jpy")]
        [IconCategory("Currency Icons")]
        Jpy = 0xF157,

        [Description("Russian Ruble (RUB)")]
        [IconId("rub")]
        [IconCategory("Currency Icons")]
        Rub = 0xF158,

        [Description("Korean Won (KRW)")]
        [IconId("krw")]
        [IconCategory("Currency Icons")]
        Krw = 0xF159,

        [Description("Bitcoin (BTC)")]
        [IconId("btc")]
        [IconCategory("Brand Icons")]
        [IconCategory("Currency Icons")]
        Btc = 0xF15A,

        [Description("File")]
        [IconId("file")]
        [IconCategory("File Type Icons")]
        [IconCategory("Text Editor Icons")]
        File = 0xF15B,

        [Description("File Text")]
        [IconId("file-text")]
        [IconCategory("Text Editor Icons")]
        [IconCategory("File Type Icons")]
        FileText = 0xF15C,

        [Description("Sort Alpha Ascending")]
        [IconId("sort-alpha-asc")]
        [IconCategory("Web Application Icons")]
        SortAlphaAsc = 0xF15D,

        [Description("Sort Alpha Descending")]
        [IconId("sort-alpha-desc")]
        [IconCategory("Web Application Icons")]
        SortAlphaDesc = 0xF15E,

        [Description("Sort Amount Ascending")]
        [IconId("sort-amount-asc")]
        [IconCategory("Web Application Icons")]
        SortAmountAsc = 0xF160,

        [Description("Sort Amount Descending")]
        [IconId("sort-amount-desc")]
        [IconCategory("Web Application Icons")]
        SortAmountDesc = 0xF161,

        [Description("Sort Numeric Ascending")]
        [IconId("sort-numeric-asc")]
        [IconCategory("Web Application Icons")]
        SortNumericAsc = 0xF162,

        [Description("Sort Numeric Descending")]
        [IconId("sort-numeric-desc")]
        [IconCategory("Web Application Icons")]
        SortNumericDesc = 0xF163,

        [Description("thumbs-up")]
        [IconId("thumbs-up")]
        [IconCategory("Hand Icons")]
        [IconCategory("Web Application Icons")]
        ThumbsUp = 0xF164,

        [Description("thumbs-down")]
        [IconId("thumbs-down")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Hand Icons")]
        ThumbsDown = 0xF165,

        [Description("YouTube Square")]
        [IconId("youtube-square")]
        [IconCategory("Brand Icons")]
        YoutubeSquare = 0xF166,

        [Description("YouTube")]
        [IconId("youtube")]
        [IconCategory("Brand Icons")]
        Youtube = 0xF167,

        [Description("Xing")]
        [IconId("xing")]
        [IconCategory("Brand Icons")]
        Xing = 0xF168,

        [Description("Xing Square")]
        [IconId("xing-square")]
        [IconCategory("Brand Icons")]
        XingSquare = 0xF169,

        [Description("YouTube Play")]
        [IconId("youtube-play")]
        [IconCategory("Video Player Icons")]
        [IconCategory("Brand Icons")]
        YoutubePlay = 0xF16A,

        [Description("Dropbox")]
        [IconId("dropbox")]
        [IconCategory("Brand Icons")]
        Dropbox = 0xF16B,

        [Description("Stack Overflow")]
        [IconId("stack-overflow")]
        [IconCategory("Brand Icons")]
        StackOverflow = 0xF16C,

        [Description("Instagram")]
        [IconId("instagram")]
        [IconCategory("Brand Icons")]
        Instagram = 0xF16D,

        [Description("Flickr")]
        [IconId("flickr")]
        [IconCategory("Brand Icons")]
        Flickr = 0xF16E,

        [Description("App.net")]
        [IconId("adn")]
        [IconCategory("Brand Icons")]
        Adn = 0xF170,

        [Description("Bitbucket")]
        [IconId("bitbucket")]
        [IconCategory("Brand Icons")]
        Bitbucket = 0xF171,

        [Description("Bitbucket Square")]
        [IconId("bitbucket-square")]
        [IconCategory("Brand Icons")]
        BitbucketSquare = 0xF172,

        [Description("Tumblr")]
        [IconId("tumblr")]
        [IconCategory("Brand Icons")]
        Tumblr = 0xF173,

        [Description("Tumblr Square")]
        [IconId("tumblr-square")]
        [IconCategory("Brand Icons")]
        TumblrSquare = 0xF174,

        [Description("Long Arrow Down")]
        [IconId("long-arrow-down")]
        [IconCategory("Directional Icons")]
        LongArrowDown = 0xF175,

        [Description("Long Arrow Up")]
        [IconId("long-arrow-up")]
        [IconCategory("Directional Icons")]
        LongArrowUp = 0xF176,

        [Description("Long Arrow Left")]
        [IconId("long-arrow-left")]
        [IconCategory("Directional Icons")]
        LongArrowLeft = 0xF177,

        [Description("Long Arrow Right")]
        [IconId("long-arrow-right")]
        [IconCategory("Directional Icons")]
        LongArrowRight = 0xF178,

        [Description("Apple")]
        [IconId("apple")]
        [IconCategory("Brand Icons")]
        Apple = 0xF179,

        [Description("Windows")]
        [IconId("windows")]
        [IconCategory("Brand Icons")]
        Windows = 0xF17A,

        [Description("Android")]
        [IconId("android")]
        [IconCategory("Brand Icons")]
        Android = 0xF17B,

        [Description("Linux")]
        [IconId("linux")]
        [IconCategory("Brand Icons")]
        Linux = 0xF17C,

        [Description("Dribbble")]
        [IconId("dribbble")]
        [IconCategory("Brand Icons")]
        Dribbble = 0xF17D,

        [Description("Skype")]
        [IconId("skype")]
        [IconCategory("Brand Icons")]
        Skype = 0xF17E,

        [Description("Foursquare")]
        [IconId("foursquare")]
        [IconCategory("Brand Icons")]
        Foursquare = 0xF180,

        [Description("Trello")]
        [IconId("trello")]
        [IconCategory("Brand Icons")]
        Trello = 0xF181,

        [Description("Female")]
        [IconId("female")]
        [IconCategory("Web Application Icons")]
        Female = 0xF182,

        [Description("Male")]
        [IconId("male")]
        [IconCategory("Web Application Icons")]
        Male = 0xF183,

        [Description("Gratipay (Gittip)")]
        [IconId("gratipay")]
        [IconCategory("Brand Icons")]
        Gratipay = 0xF184,

        [Description("Sun Outlined")]
        [IconId("sun-o")]
        [IconCategory("Web Application Icons")]
        SunOutline = 0xF185,

        [Description("Moon Outlined")]
        [IconId("moon-o")]
        [IconCategory("Web Application Icons")]
        MoonOutline = 0xF186,

        [Description("Archive")]
        [IconId("archive")]
        [IconCategory("Web Application Icons")]
        Archive = 0xF187,

        [Description("Bug")]
        [IconId("bug")]
        [IconCategory("Web Application Icons")]
        Bug = 0xF188,

        [Description("VK")]
        [IconId("vk")]
        [IconCategory("Brand Icons")]
        Vk = 0xF189,

        [Description("Weibo")]
        [IconId("weibo")]
        [IconCategory("Brand Icons")]
        Weibo = 0xF18A,

        [Description("Renren")]
        [IconId("renren")]
        [IconCategory("Brand Icons")]
        Renren = 0xF18B,

        [Description("Pagelines")]
        [IconId("pagelines")]
        [IconCategory("Brand Icons")]
        Pagelines = 0xF18C,

        [Description("Stack Exchange")]
        [IconId("stack-exchange")]
        [IconCategory("Brand Icons")]
        StackExchange = 0xF18D,

        [Description("Arrow Circle Outlined Right")]
        [IconId("arrow-circle-o-right")]
        [IconCategory("Directional Icons")]
        ArrowCircleOutlineRight = 0xF18E,

        [Description("Arrow Circle Outlined Left")]
        [IconId("arrow-circle-o-left")]
        [IconCategory("Directional Icons")]
        ArrowCircleOutlineLeft = 0xF190,

        [Description("Caret Square Outlined Left")]
        [IconId("caret-square-o-left")]
        [IconCategory("Directional Icons")]
        [IconCategory("Web Application Icons")]
        CaretSquareOutlineLeft = 0xF191,

        [Description("Dot Circle Outlined")]
        [IconId("dot-circle-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        DotCircleOutline = 0xF192,

        [Description("Wheelchair")]
        [IconId("wheelchair")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Medical Icons")]
        [IconCategory("Web Application Icons")]
        Wheelchair = 0xF193,

        [Description("Vimeo Square")]
        [IconId("vimeo-square")]
        [IconCategory("Brand Icons")]
        VimeoSquare = 0xF194,

        [Description("Turkish Lira (TRY)")]
        [IconId("try")]
        [IconCategory("Currency Icons")]
        Try = 0xF195,

        [Description("Plus Square Outlined")]
        [IconId("plus-square-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Form Control Icons")]
        PlusSquareOutline = 0xF196,

        [Description("Space Shuttle")]
        [IconId("space-shuttle")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        SpaceShuttle = 0xF197,

        [Description("Slack Logo")]
        [IconId("slack")]
        [IconCategory("Brand Icons")]
        Slack = 0xF198,

        [Description("Envelope Square")]
        [IconId("envelope-square")]
        [IconCategory("Web Application Icons")]
        EnvelopeSquare = 0xF199,

        [Description("WordPress Logo")]
        [IconId("wordpress")]
        [IconCategory("Brand Icons")]
        Wordpress = 0xF19A,

        [Description("OpenID")]
        [IconId("openid")]
        [IconCategory("Brand Icons")]
        Openid = 0xF19B,

        [Description("University")]
        [IconId("university")]
        [IconCategory("Web Application Icons")]
        University = 0xF19C,

        [Description("Graduation Cap")]
        [IconId("graduation-cap")]
        [IconCategory("Web Application Icons")]
        GraduationCap = 0xF19D,

        [Description("Yahoo Logo")]
        [IconId("yahoo")]
        [IconCategory("Brand Icons")]
        Yahoo = 0xF19E,

        [Description("Google Logo")]
        [IconId("google")]
        [IconCategory("Brand Icons")]
        Google = 0xF1A0,

        [Description("reddit Logo")]
        [IconId("reddit")]
        [IconCategory("Brand Icons")]
        Reddit = 0xF1A1,

        [Description("reddit Square")]
        [IconId("reddit-square")]
        [IconCategory("Brand Icons")]
        RedditSquare = 0xF1A2,

        [Description("StumbleUpon Circle")]
        [IconId("stumbleupon-circle")]
        [IconCategory("Brand Icons")]
        StumbleuponCircle = 0xF1A3,

        [Description("StumbleUpon Logo")]
        [IconId("stumbleupon")]
        [IconCategory("Brand Icons")]
        Stumbleupon = 0xF1A4,

        [Description("Delicious Logo")]
        [IconId("delicious")]
        [IconCategory("Brand Icons")]
        Delicious = 0xF1A5,

        [Description("Digg Logo")]
        [IconId("digg")]
        [IconCategory("Brand Icons")]
        Digg = 0xF1A6,

        [Description("Pied Piper PP Logo (Old)")]
        [IconId("pied-piper-pp")]
        [IconCategory("Brand Icons")]
        PiedPiperPp = 0xF1A7,

        [Description("Pied Piper Alternate Logo")]
        [IconId("pied-piper-alt")]
        [IconCategory("Brand Icons")]
        PiedPiperAlt = 0xF1A8,

        [Description("Drupal Logo")]
        [IconId("drupal")]
        [IconCategory("Brand Icons")]
        Drupal = 0xF1A9,

        [Description("Joomla Logo")]
        [IconId("joomla")]
        [IconCategory("Brand Icons")]
        Joomla = 0xF1AA,

        [Description("Language")]
        [IconId("language")]
        [IconCategory("Web Application Icons")]
        Language = 0xF1AB,

        [Description("Fax")]
        [IconId("fax")]
        [IconCategory("Web Application Icons")]
        Fax = 0xF1AC,

        [Description("Building")]
        [IconId("building")]
        [IconCategory("Web Application Icons")]
        Building = 0xF1AD,

        [Description("Child")]
        [IconId("child")]
        [IconCategory("Web Application Icons")]
        Child = 0xF1AE,

        [Description("Paw")]
        [IconId("paw")]
        [IconCategory("Web Application Icons")]
        Paw = 0xF1B0,

        [Description("spoon")]
        [IconId("spoon")]
        [IconCategory("Web Application Icons")]
        Spoon = 0xF1B1,

        [Description("Cube")]
        [IconId("cube")]
        [IconCategory("Web Application Icons")]
        Cube = 0xF1B2,

        [Description("Cubes")]
        [IconId("cubes")]
        [IconCategory("Web Application Icons")]
        Cubes = 0xF1B3,

        [Description("Behance")]
        [IconId("behance")]
        [IconCategory("Brand Icons")]
        Behance = 0xF1B4,

        [Description("Behance Square")]
        [IconId("behance-square")]
        [IconCategory("Brand Icons")]
        BehanceSquare = 0xF1B5,

        [Description("Steam")]
        [IconId("steam")]
        [IconCategory("Brand Icons")]
        Steam = 0xF1B6,

        [Description("Steam Square")]
        [IconId("steam-square")]
        [IconCategory("Brand Icons")]
        SteamSquare = 0xF1B7,

        [Description("Recycle")]
        [IconId("recycle")]
        [IconCategory("Web Application Icons")]
        Recycle = 0xF1B8,

        [Description("Car")]
        [IconId("car")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Web Application Icons")]
        Car = 0xF1B9,

        [Description("Taxi")]
        [IconId("taxi")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        Taxi = 0xF1BA,

        [Description("Tree")]
        [IconId("tree")]
        [IconCategory("Web Application Icons")]
        Tree = 0xF1BB,

        [Description("Spotify")]
        [IconId("spotify")]
        [IconCategory("Brand Icons")]
        Spotify = 0xF1BC,

        [Description("deviantART")]
        [IconId("deviantart")]
        [IconCategory("Brand Icons")]
        Deviantart = 0xF1BD,

        [Description("SoundCloud")]
        [IconId("soundcloud")]
        [IconCategory("Brand Icons")]
        Soundcloud = 0xF1BE,

        [Description("Database")]
        [IconId("database")]
        [IconCategory("Web Application Icons")]
        Database = 0xF1C0,

        [Description("PDF File Outlined")]
        [IconId("file-pdf-o")]
        [IconCategory("File Type Icons")]
        [IconCategory("Web Application Icons")]
        FilePdfOutline = 0xF1C1,

        [Description("Word File Outlined")]
        [IconId("file-word-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("File Type Icons")]
        FileWordOutline = 0xF1C2,

        [Description("Excel File Outlined")]
        [IconId("file-excel-o")]
        [IconCategory("File Type Icons")]
        [IconCategory("Web Application Icons")]
        FileExcelOutline = 0xF1C3,

        [Description("Powerpoint File Outlined")]
        [IconId("file-powerpoint-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("File Type Icons")]
        FilePowerpointOutline = 0xF1C4,

        [Description("Image File Outlined")]
        [IconId("file-image-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("File Type Icons")]
        FileImageOutline = 0xF1C5,

        [Description("Archive File Outlined")]
        [IconId("file-archive-o")]
        [IconCategory("File Type Icons")]
        [IconCategory("Web Application Icons")]
        FileArchiveOutline = 0xF1C6,

        [Description("Audio File Outlined")]
        [IconId("file-audio-o")]
        [IconCategory("File Type Icons")]
        [IconCategory("Web Application Icons")]
        FileAudioOutline = 0xF1C7,

        [Description("Video File Outlined")]
        [IconId("file-video-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("File Type Icons")]
        FileVideoOutline = 0xF1C8,

        [Description("Code File Outlined")]
        [IconId("file-code-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("File Type Icons")]
        FileCodeOutline = 0xF1C9,

        [Description("Vine")]
        [IconId("vine")]
        [IconCategory("Brand Icons")]
        Vine = 0xF1CA,

        [Description("Codepen")]
        [IconId("codepen")]
        [IconCategory("Brand Icons")]
        Codepen = 0xF1CB,

        [Description("jsFiddle")]
        [IconId("jsfiddle")]
        [IconCategory("Brand Icons")]
        Jsfiddle = 0xF1CC,

        [Description("Life Ring")]
        [IconId("life-ring")]
        [IconCategory("Web Application Icons")]
        LifeRing = 0xF1CD,

        [Description("Circle Outlined Notched")]
        [IconId("circle-o-notch")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Spinner Icons")]
        CircleOutlineNotch = 0xF1CE,

        [Description("Rebel Alliance")]
        [IconId("rebel")]
        [IconCategory("Brand Icons")]
        Rebel = 0xF1D0,

        [Description("Galactic Empire")]
        [IconId("empire")]
        [IconCategory("Brand Icons")]
        Empire = 0xF1D1,

        [Description("Git Square")]
        [IconId("git-square")]
        [IconCategory("Brand Icons")]
        GitSquare = 0xF1D2,

        [Description("Git")]
        [IconId("git")]
        [IconCategory("Brand Icons")]
        Git = 0xF1D3,

        [Description("Hacker News")]
        [IconId("hacker-news")]
        [IconCategory("Brand Icons")]
        HackerNews = 0xF1D4,

        [Description("Tencent Weibo")]
        [IconId("tencent-weibo")]
        [IconCategory("Brand Icons")]
        TencentWeibo = 0xF1D5,

        [Description("QQ")]
        [IconId("qq")]
        [IconCategory("Brand Icons")]
        Qq = 0xF1D6,

        [Description("Weixin (WeChat)")]
        [IconId("weixin")]
        [IconCategory("Brand Icons")]
        Weixin = 0xF1D7,

        [Description("Paper Plane")]
        [IconId("paper-plane")]
        [IconCategory("Web Application Icons")]
        PaperPlane = 0xF1D8,

        [Description("Paper Plane Outlined")]
        [IconId("paper-plane-o")]
        [IconCategory("Web Application Icons")]
        PaperPlaneOutline = 0xF1D9,

        [Description("History")]
        [IconId("history")]
        [IconCategory("Web Application Icons")]
        History = 0xF1DA,

        [Description("Circle Outlined Thin")]
        [IconId("circle-thin")]
        [IconCategory("Web Application Icons")]
        CircleThin = 0xF1DB,

        [Description("header")]
        [IconId("header")]
        [IconCategory("Text Editor Icons")]
        Header = 0xF1DC,

        [Description("paragraph")]
        [IconId("paragraph")]
        [IconCategory("Text Editor Icons")]
        Paragraph = 0xF1DD,

        [Description("Sliders")]
        [IconId("sliders")]
        [IconCategory("Web Application Icons")]
        Sliders = 0xF1DE,

        [Description("Share Alt")]
        [IconId("share-alt")]
        [IconCategory("Brand Icons")]
        [IconCategory("Web Application Icons")]
        ShareAlt = 0xF1E0,

        [Description("Share Alt Square")]
        [IconId("share-alt-square")]
        [IconCategory("Brand Icons")]
        [IconCategory("Web Application Icons")]
        ShareAltSquare = 0xF1E1,

        [Description("Bomb")]
        [IconId("bomb")]
        [IconCategory("Web Application Icons")]
        Bomb = 0xF1E2,

        [Description("Futbol Outlined")]
        [IconId("futbol-o")]
        [IconCategory("Web Application Icons")]
        FutbolOutline = 0xF1E3,

        [Description("TTY")]
        [IconId("tty")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Web Application Icons")]
        Tty = 0xF1E4,

        [Description("Binoculars")]
        [IconId("binoculars")]
        [IconCategory("Web Application Icons")]
        Binoculars = 0xF1E5,

        [Description("Plug")]
        [IconId("plug")]
        [IconCategory("Web Application Icons")]
        Plug = 0xF1E6,

        [Description("Slideshare")]
        [IconId("slideshare")]
        [IconCategory("Brand Icons")]
        Slideshare = 0xF1E7,

        [Description("Twitch")]
        [IconId("twitch")]
        [IconCategory("Brand Icons")]
        Twitch = 0xF1E8,

        [Description("Yelp")]
        [IconId("yelp")]
        [IconCategory("Brand Icons")]
        Yelp = 0xF1E9,

        [Description("Newspaper Outlined")]
        [IconId("newspaper-o")]
        [IconCategory("Web Application Icons")]
        NewspaperOutline = 0xF1EA,

        [Description("WiFi")]
        [IconId("wifi")]
        [IconCategory("Web Application Icons")]
        Wifi = 0xF1EB,

        [Description("Calculator")]
        [IconId("calculator")]
        [IconCategory("Web Application Icons")]
        Calculator = 0xF1EC,

        [Description("Paypal")]
        [IconId("paypal")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        Paypal = 0xF1ED,

        [Description("Google Wallet")]
        [IconId("google-wallet")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        GoogleWallet = 0xF1EE,

        [Description("Visa Credit Card")]
        [IconId("cc-visa")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcVisa = 0xF1F0,

        [Description("MasterCard Credit Card")]
        [IconId("cc-mastercard")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcMastercard = 0xF1F1,

        [Description("Discover Credit Card")]
        [IconId("cc-discover")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcDiscover = 0xF1F2,

        [Description("American Express Credit Card")]
        [IconId("cc-amex")]
        [IconCategory("Payment Icons")]
        [IconCategory("Brand Icons")]
        CcAmex = 0xF1F3,

        [Description("Paypal Credit Card")]
        [IconId("cc-paypal")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcPaypal = 0xF1F4,

        [Description("Stripe Credit Card")]
        [IconId("cc-stripe")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcStripe = 0xF1F5,

        [Description("Bell Slash")]
        [IconId("bell-slash")]
        [IconCategory("Web Application Icons")]
        BellSlash = 0xF1F6,

        [Description("Bell Slash Outlined")]
        [IconId("bell-slash-o")]
        [IconCategory("Web Application Icons")]
        BellSlashOutline = 0xF1F7,

        [Description("Trash")]
        [IconId("trash")]
        [IconCategory("Web Application Icons")]
        Trash = 0xF1F8,

        [Description("Copyright")]
        [IconId("copyright")]
        [IconCategory("Web Application Icons")]
        Copyright = 0xF1F9,

        [Description("At")]
        [IconId("at")]
        [IconCategory("Web Application Icons")]
        At = 0xF1FA,

        [Description("Eyedropper")]
        [IconId("eyedropper")]
        [IconCategory("Web Application Icons")]
        Eyedropper = 0xF1FB,

        [Description("Paint Brush")]
        [IconId("paint-brush")]
        [IconCategory("Web Application Icons")]
        PaintBrush = 0xF1FC,

        [Description("Birthday Cake")]
        [IconId("birthday-cake")]
        [IconCategory("Web Application Icons")]
        BirthdayCake = 0xF1FD,

        [Description("Area Chart")]
        [IconId("area-chart")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Chart Icons")]
        AreaChart = 0xF1FE,

        [Description("Pie Chart")]
        [IconId("pie-chart")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Chart Icons")]
        PieChart = 0xF200,

        [Description("Line Chart")]
        [IconId("line-chart")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Chart Icons")]
        LineChart = 0xF201,

        [Description("last.fm")]
        [IconId("lastfm")]
        [IconCategory("Brand Icons")]
        Lastfm = 0xF202,

        [Description("last.fm Square")]
        [IconId("lastfm-square")]
        [IconCategory("Brand Icons")]
        LastfmSquare = 0xF203,

        [Description("Toggle Off")]
        [IconId("toggle-off")]
        [IconCategory("Web Application Icons")]
        ToggleOff = 0xF204,

        [Description("Toggle On")]
        [IconId("toggle-on")]
        [IconCategory("Web Application Icons")]
        ToggleOn = 0xF205,

        [Description("Bicycle")]
        [IconId("bicycle")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Web Application Icons")]
        Bicycle = 0xF206,

        [Description("Bus")]
        [IconId("bus")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        Bus = 0xF207,

        [Description("ioxhost")]
        [IconId("ioxhost")]
        [IconCategory("Brand Icons")]
        Ioxhost = 0xF208,

        [Description("AngelList")]
        [IconId("angellist")]
        [IconCategory("Brand Icons")]
        Angellist = 0xF209,

        [Description("Closed Captions")]
        [IconId("cc")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Web Application Icons")]
        Cc = 0xF20A,

        [Description("Shekel (ILS)")]
        [IconId("ils")]
        [IconCategory("Currency Icons")]
        Ils = 0xF20B,

        [Description("meanpath")]
        [IconId("meanpath")]
        [IconCategory("Brand Icons")]
        Meanpath = 0xF20C,

        [Description("BuySellAds")]
        [IconId("buysellads")]
        [IconCategory("Brand Icons")]
        Buysellads = 0xF20D,

        [Description("Connect Develop")]
        [IconId("connectdevelop")]
        [IconCategory("Brand Icons")]
        Connectdevelop = 0xF20E,

        [Description("DashCube")]
        [IconId("dashcube")]
        [IconCategory("Brand Icons")]
        Dashcube = 0xF210,

        [Description("Forumbee")]
        [IconId("forumbee")]
        [IconCategory("Brand Icons")]
        Forumbee = 0xF211,

        [Description("Leanpub")]
        [IconId("leanpub")]
        [IconCategory("Brand Icons")]
        Leanpub = 0xF212,

        [Description("Sellsy")]
        [IconId("sellsy")]
        [IconCategory("Brand Icons")]
        Sellsy = 0xF213,

        [Description("Shirts in Bulk")]
        [IconId("shirtsinbulk")]
        [IconCategory("Brand Icons")]
        Shirtsinbulk = 0xF214,

        [Description("SimplyBuilt")]
        [IconId("simplybuilt")]
        [IconCategory("Brand Icons")]
        Simplybuilt = 0xF215,

        [Description("skyatlas")]
        [IconId("skyatlas")]
        [IconCategory("Brand Icons")]
        Skyatlas = 0xF216,

        [Description("Add to Shopping Cart")]
        [IconId("cart-plus")]
        [IconCategory("Web Application Icons")]
        CartPlus = 0xF217,

        [Description("Shopping Cart Arrow Down")]
        [IconId("cart-arrow-down")]
        [IconCategory("Web Application Icons")]
        CartArrowDown = 0xF218,

        [Description("Diamond")]
        [IconId("diamond")]
        [IconCategory("Web Application Icons")]
        Diamond = 0xF219,

        [Description("Ship")]
        [IconId("ship")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Web Application Icons")]
        Ship = 0xF21A,

        [Description("User Secret")]
        [IconId("user-secret")]
        [IconCategory("Web Application Icons")]
        UserSecret = 0xF21B,

        [Description("Motorcycle")]
        [IconId("motorcycle")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Transportation Icons")]
        Motorcycle = 0xF21C,

        [Description("Street View")]
        [IconId("street-view")]
        [IconCategory("Web Application Icons")]
        StreetView = 0xF21D,

        [Description("Heartbeat")]
        [IconId("heartbeat")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Medical Icons")]
        Heartbeat = 0xF21E,

        [Description("Venus")]
        [IconId("venus")]
        [IconCategory("Gender Icons")]
        Venus = 0xF221,

        [Description("Mars")]
        [IconId("mars")]
        [IconCategory("Gender Icons")]
        Mars = 0xF222,

        [Description("Mercury")]
        [IconId("mercury")]
        [IconCategory("Gender Icons")]
        Mercury = 0xF223,

        [Description("Transgender")]
        [IconId("transgender")]
        [IconCategory("Gender Icons")]
        Transgender = 0xF224,

        [Description("Transgender Alt")]
        [IconId("transgender-alt")]
        [IconCategory("Gender Icons")]
        TransgenderAlt = 0xF225,

        [Description("Venus Double")]
        [IconId("venus-double")]
        [IconCategory("Gender Icons")]
        VenusDouble = 0xF226,

        [Description("Mars Double")]
        [IconId("mars-double")]
        [IconCategory("Gender Icons")]
        MarsDouble = 0xF227,

        [Description("Venus Mars")]
        [IconId("venus-mars")]
        [IconCategory("Gender Icons")]
        VenusMars = 0xF228,

        [Description("Mars Stroke")]
        [IconId("mars-stroke")]
        [IconCategory("Gender Icons")]
        MarsStroke = 0xF229,

        [Description("Mars Stroke Vertical")]
        [IconId("mars-stroke-v")]
        [IconCategory("Gender Icons")]
        MarsStrokeV = 0xF22A,

        [Description("Mars Stroke Horizontal")]
        [IconId("mars-stroke-h")]
        [IconCategory("Gender Icons")]
        MarsStrokeH = 0xF22B,

        [Description("Neuter")]
        [IconId("neuter")]
        [IconCategory("Gender Icons")]
        Neuter = 0xF22C,

        [Description("Genderless")]
        [IconId("genderless")]
        [IconCategory("Gender Icons")]
        Genderless = 0xF22D,

        [Description("Facebook Official")]
        [IconId("facebook-official")]
        [IconCategory("Brand Icons")]
        FacebookOfficial = 0xF230,

        [Description("Pinterest P")]
        [IconId("pinterest-p")]
        [IconCategory("Brand Icons")]
        PinterestP = 0xF231,

        [Description("What's App")]
        [IconId("whatsapp")]
        [IconCategory("Brand Icons")]
        Whatsapp = 0xF232,

        [Description("Server")]
        [IconId("server")]
        [IconCategory("Web Application Icons")]
        Server = 0xF233,

        [Description("Add User")]
        [IconId("user-plus")]
        [IconCategory("Web Application Icons")]
        UserPlus = 0xF234,

        [Description("Remove User")]
        [IconId("user-times")]
        [IconCategory("Web Application Icons")]
        UserTimes = 0xF235,

        [Description("Bed")]
        [IconId("bed")]
        [IconCategory("Web Application Icons")]
        Bed = 0xF236,

        [Description("Viacoin")]
        [IconId("viacoin")]
        [IconCategory("Brand Icons")]
        Viacoin = 0xF237,

        [Description("Train")]
        [IconId("train")]
        [IconCategory("Transportation Icons")]
        Train = 0xF238,

        [Description("Subway")]
        [IconId("subway")]
        [IconCategory("Transportation Icons")]
        Subway = 0xF239,

        [Description("Medium")]
        [IconId("medium")]
        [IconCategory("Brand Icons")]
        Medium = 0xF23A,

        [Description("Y Combinator")]
        [IconId("y-combinator")]
        [IconCategory("Brand Icons")]
        YCombinator = 0xF23B,

        [Description("Optin Monster")]
        [IconId("optin-monster")]
        [IconCategory("Brand Icons")]
        OptinMonster = 0xF23C,

        [Description("OpenCart")]
        [IconId("opencart")]
        [IconCategory("Brand Icons")]
        Opencart = 0xF23D,

        [Description("ExpeditedSSL")]
        [IconId("expeditedssl")]
        [IconCategory("Brand Icons")]
        Expeditedssl = 0xF23E,

        [Description("Battery Full")]
        [IconId("battery-full")]
        [IconCategory("Web Application Icons")]
        BatteryFull = 0xF240,

        [Description("Battery 3/4 Full")]
        [IconId("battery-three-quarters")]
        [IconCategory("Web Application Icons")]
        BatteryThreeQuarters = 0xF241,

        [Description("Battery 1/2 Full")]
        [IconId("battery-half")]
        [IconCategory("Web Application Icons")]
        BatteryHalf = 0xF242,

        [Description("Battery 1/4 Full")]
        [IconId("battery-quarter")]
        [IconCategory("Web Application Icons")]
        BatteryQuarter = 0xF243,

        [Description("Battery Empty")]
        [IconId("battery-empty")]
        [IconCategory("Web Application Icons")]
        BatteryEmpty = 0xF244,

        [Description("Mouse Pointer")]
        [IconId("mouse-pointer")]
        [IconCategory("Web Application Icons")]
        MousePointer = 0xF245,

        [Description("I Beam Cursor")]
        [IconId("i-cursor")]
        [IconCategory("Web Application Icons")]
        ICursor = 0xF246,

        [Description("Object Group")]
        [IconId("object-group")]
        [IconCategory("Web Application Icons")]
        ObjectGroup = 0xF247,

        [Description("Object Ungroup")]
        [IconId("object-ungroup")]
        [IconCategory("Web Application Icons")]
        ObjectUngroup = 0xF248,

        [Description("Sticky Note")]
        [IconId("sticky-note")]
        [IconCategory("Web Application Icons")]
        StickyNote = 0xF249,

        [Description("Sticky Note Outlined")]
        [IconId("sticky-note-o")]
        [IconCategory("Web Application Icons")]
        StickyNoteOutline = 0xF24A,

        [Description("JCB Credit Card")]
        [IconId("cc-jcb")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcJcb = 0xF24B,

        [Description("Diner's Club Credit Card")]
        [IconId("cc-diners-club")]
        [IconCategory("Brand Icons")]
        [IconCategory("Payment Icons")]
        CcDinersClub = 0xF24C,

        [Description("Clone")]
        [IconId("clone")]
        [IconCategory("Web Application Icons")]
        Clone = 0xF24D,

        [Description("Balance Scale")]
        [IconId("balance-scale")]
        [IconCategory("Web Application Icons")]
        BalanceScale = 0xF24E,

        [Description("Hourglass Outlined")]
        [IconId("hourglass-o")]
        [IconCategory("Web Application Icons")]
        HourglassOutline = 0xF250,

        [Description("Hourglass Start")]
        [IconId("hourglass-start")]
        [IconCategory("Web Application Icons")]
        HourglassStart = 0xF251,

        [Description("Hourglass Half")]
        [IconId("hourglass-half")]
        [IconCategory("Web Application Icons")]
        HourglassHalf = 0xF252,

        [Description("Hourglass End")]
        [IconId("hourglass-end")]
        [IconCategory("Web Application Icons")]
        HourglassEnd = 0xF253,

        [Description("Hourglass")]
        [IconId("hourglass")]
        [IconCategory("Web Application Icons")]
        Hourglass = 0xF254,

        [Description("Rock (Hand)")]
        [IconId("hand-rock-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Hand Icons")]
        HandRockOutline = 0xF255,

        [Description("Paper (Hand)")]
        [IconId("hand-paper-o")]
        [IconCategory("Hand Icons")]
        [IconCategory("Web Application Icons")]
        HandPaperOutline = 0xF256,

        [Description("Scissors (Hand)")]
        [IconId("hand-scissors-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Hand Icons")]
        HandScissorsOutline = 0xF257,

        [Description("Lizard (Hand)")]
        [IconId("hand-lizard-o")]
        [IconCategory("Hand Icons")]
        [IconCategory("Web Application Icons")]
        HandLizardOutline = 0xF258,

        [Description("Spock (Hand)")]
        [IconId("hand-spock-o")]
        [IconCategory("Hand Icons")]
        [IconCategory("Web Application Icons")]
        HandSpockOutline = 0xF259,

        [Description("Hand Pointer")]
        [IconId("hand-pointer-o")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Hand Icons")]
        HandPointerOutline = 0xF25A,

        [Description("Hand Peace")]
        [IconId("hand-peace-o")]
        [IconCategory("Hand Icons")]
        [IconCategory("Web Application Icons")]
        HandPeaceOutline = 0xF25B,

        [Description("Trademark")]
        [IconId("trademark")]
        [IconCategory("Web Application Icons")]
        Trademark = 0xF25C,

        [Description("Registered Trademark")]
        [IconId("registered")]
        [IconCategory("Web Application Icons")]
        Registered = 0xF25D,

        [Description("Creative Commons")]
        [IconId("creative-commons")]
        [IconCategory("Web Application Icons")]
        CreativeCommons = 0xF25E,

        [Description("GG Currency")]
        [IconId("gg")]
        [IconCategory("Currency Icons")]
        [IconCategory("Brand Icons")]
        Gg = 0xF260,

        [Description("GG Currency Circle")]
        [IconId("gg-circle")]
        [IconCategory("Brand Icons")]
        [IconCategory("Currency Icons")]
        GgCircle = 0xF261,

        [Description("TripAdvisor")]
        [IconId("tripadvisor")]
        [IconCategory("Brand Icons")]
        Tripadvisor = 0xF262,

        [Description("Odnoklassniki")]
        [IconId("odnoklassniki")]
        [IconCategory("Brand Icons")]
        Odnoklassniki = 0xF263,

        [Description("Odnoklassniki Square")]
        [IconId("odnoklassniki-square")]
        [IconCategory("Brand Icons")]
        OdnoklassnikiSquare = 0xF264,

        [Description("Get Pocket")]
        [IconId("get-pocket")]
        [IconCategory("Brand Icons")]
        GetPocket = 0xF265,

        [Description("Wikipedia W")]
        [IconId("wikipedia-w")]
        [IconCategory("Brand Icons")]
        WikipediaW = 0xF266,

        [Description("Safari")]
        [IconId("safari")]
        [IconCategory("Brand Icons")]
        Safari = 0xF267,

        [Description("Chrome")]
        [IconId("chrome")]
        [IconCategory("Brand Icons")]
        Chrome = 0xF268,

        [Description("Firefox")]
        [IconId("firefox")]
        [IconCategory("Brand Icons")]
        Firefox = 0xF269,

        [Description("Opera")]
        [IconId("opera")]
        [IconCategory("Brand Icons")]
        Opera = 0xF26A,

        [Description("Internet-explorer")]
        [IconId("internet-explorer")]
        [IconCategory("Brand Icons")]
        InternetExplorer = 0xF26B,

        [Description("Television")]
        [IconId("television")]
        [IconCategory("Web Application Icons")]
        Television = 0xF26C,

        [Description("Contao")]
        [IconId("contao")]
        [IconCategory("Brand Icons")]
        Contao = 0xF26D,

        [Description("500px")]
        [IconId("500px")]
        [IconCategory("Brand Icons")]
        _500Px = 0xF26E,

        [Description("Amazon")]
        [IconId("amazon")]
        [IconCategory("Brand Icons")]
        Amazon = 0xF270,

        [Description("Calendar Plus Outlined")]
        [IconId("calendar-plus-o")]
        [IconCategory("Web Application Icons")]
        CalendarPlusOutline = 0xF271,

        [Description("Calendar Minus Outlined")]
        [IconId("calendar-minus-o")]
        [IconCategory("Web Application Icons")]
        CalendarMinusOutline = 0xF272,

        [Description("Calendar Times Outlined")]
        [IconId("calendar-times-o")]
        [IconCategory("Web Application Icons")]
        CalendarTimesOutline = 0xF273,

        [Description("Calendar Check Outlined")]
        [IconId("calendar-check-o")]
        [IconCategory("Web Application Icons")]
        CalendarCheckOutline = 0xF274,

        [Description("Industry")]
        [IconId("industry")]
        [IconCategory("Web Application Icons")]
        Industry = 0xF275,

        [Description("Map Pin")]
        [IconId("map-pin")]
        [IconCategory("Web Application Icons")]
        MapPin = 0xF276,

        [Description("Map Signs")]
        [IconId("map-signs")]
        [IconCategory("Web Application Icons")]
        MapSigns = 0xF277,

        [Description("Map Outlined")]
        [IconId("map-o")]
        [IconCategory("Web Application Icons")]
        MapOutline = 0xF278,

        [Description("Map")]
        [IconId("map")]
        [IconCategory("Web Application Icons")]
        Map = 0xF279,

        [Description("Commenting")]
        [IconId("commenting")]
        [IconCategory("Web Application Icons")]
        Commenting = 0xF27A,

        [Description("Commenting Outlined")]
        [IconId("commenting-o")]
        [IconCategory("Web Application Icons")]
        CommentingOutline = 0xF27B,

        [Description("Houzz")]
        [IconId("houzz")]
        [IconCategory("Brand Icons")]
        Houzz = 0xF27C,

        [Description("Vimeo")]
        [IconId("vimeo")]
        [IconCategory("Brand Icons")]
        Vimeo = 0xF27D,

        [Description("Font Awesome Black Tie")]
        [IconId("black-tie")]
        [IconCategory("Brand Icons")]
        BlackTie = 0xF27E,

        [Description("Fonticons")]
        [IconId("fonticons")]
        [IconCategory("Brand Icons")]
        Fonticons = 0xF280,

        [Description("reddit Alien")]
        [IconId("reddit-alien")]
        [IconCategory("Brand Icons")]
        RedditAlien = 0xF281,

        [Description("Edge Browser")]
        [IconId("edge")]
        [IconCategory("Brand Icons")]
        Edge = 0xF282,

        [Description("Credit Card")]
        [IconId("credit-card-alt")]
        [IconCategory("Payment Icons")]
        [IconCategory("Web Application Icons")]
        CreditCardAlt = 0xF283,

        [Description("Codie Pie")]
        [IconId("codiepie")]
        [IconCategory("Brand Icons")]
        Codiepie = 0xF284,

        [Description("MODX")]
        [IconId("modx")]
        [IconCategory("Brand Icons")]
        Modx = 0xF285,

        [Description("Fort Awesome")]
        [IconId("fort-awesome")]
        [IconCategory("Brand Icons")]
        FortAwesome = 0xF286,

        [Description("USB")]
        [IconId("usb")]
        [IconCategory("Brand Icons")]
        Usb = 0xF287,

        [Description("Product Hunt")]
        [IconId("product-hunt")]
        [IconCategory("Brand Icons")]
        ProductHunt = 0xF288,

        [Description("Mixcloud")]
        [IconId("mixcloud")]
        [IconCategory("Brand Icons")]
        Mixcloud = 0xF289,

        [Description("Scribd")]
        [IconId("scribd")]
        [IconCategory("Brand Icons")]
        Scribd = 0xF28A,

        [Description("Pause Circle")]
        [IconId("pause-circle")]
        [IconCategory("Video Player Icons")]
        PauseCircle = 0xF28B,

        [Description("Pause Circle Outlined")]
        [IconId("pause-circle-o")]
        [IconCategory("Video Player Icons")]
        PauseCircleOutline = 0xF28C,

        [Description("Stop Circle")]
        [IconId("stop-circle")]
        [IconCategory("Video Player Icons")]
        StopCircle = 0xF28D,

        [Description("Stop Circle Outlined")]
        [IconId("stop-circle-o")]
        [IconCategory("Video Player Icons")]
        StopCircleOutline = 0xF28E,

        [Description("Shopping Bag")]
        [IconId("shopping-bag")]
        [IconCategory("Web Application Icons")]
        ShoppingBag = 0xF290,

        [Description("Shopping Basket")]
        [IconId("shopping-basket")]
        [IconCategory("Web Application Icons")]
        ShoppingBasket = 0xF291,

        [Description("Hashtag")]
        [IconId("hashtag")]
        [IconCategory("Web Application Icons")]
        Hashtag = 0xF292,

        [Description("Bluetooth")]
        [IconId("bluetooth")]
        [IconCategory("Brand Icons")]
        [IconCategory("Web Application Icons")]
        Bluetooth = 0xF293,

        [Description("Bluetooth")]
        [IconId("bluetooth-b")]
        [IconCategory("Brand Icons")]
        [IconCategory("Web Application Icons")]
        BluetoothB = 0xF294,

        [Description("Percent")]
        [IconId("percent")]
        [IconCategory("Web Application Icons")]
        Percent = 0xF295,

        [Description("GitLab")]
        [IconId("gitlab")]
        [IconCategory("Brand Icons")]
        Gitlab = 0xF296,

        [Description("WPBeginner")]
        [IconId("wpbeginner")]
        [IconCategory("Brand Icons")]
        Wpbeginner = 0xF297,

        [Description("WPForms")]
        [IconId("wpforms")]
        [IconCategory("Brand Icons")]
        Wpforms = 0xF298,

        [Description("Envira Gallery")]
        [IconId("envira")]
        [IconCategory("Brand Icons")]
        Envira = 0xF299,

        [Description("Universal Access")]
        [IconId("universal-access")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        UniversalAccess = 0xF29A,

        [Description("Wheelchair Alt")]
        [IconId("wheelchair-alt")]
        [IconCategory("Medical Icons")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Transportation Icons")]
        [IconCategory("Web Application Icons")]
        WheelchairAlt = 0xF29B,

        [Description("Question Circle Outlined")]
        [IconId("question-circle-o")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Web Application Icons")]
        QuestionCircleOutline = 0xF29C,

        [Description("Blind")]
        [IconId("blind")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        Blind = 0xF29D,

        [Description("Audio Description")]
        [IconId("audio-description")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        AudioDescription = 0xF29E,

        [Description("Volume Control Phone")]
        [IconId("volume-control-phone")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Web Application Icons")]
        VolumeControlPhone = 0xF2A0,

        [Description("Braille")]
        [IconId("braille")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        Braille = 0xF2A1,

        [Description("Assistive Listening Systems")]
        [IconId("assistive-listening-systems")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        AssistiveListeningSystems = 0xF2A2,

        [Description("American Sign Language Interpreting")]
        [IconId("american-sign-language-interpreting")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        AmericanSignLanguageInterpreting = 0xF2A3,

        [Description("Deaf")]
        [IconId("deaf")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Web Application Icons")]
        Deaf = 0xF2A4,

        [Description("Glide")]
        [IconId("glide")]
        [IconCategory("Brand Icons")]
        Glide = 0xF2A5,

        [Description("Glide G")]
        [IconId("glide-g")]
        [IconCategory("Brand Icons")]
        GlideG = 0xF2A6,

        [Description("Sign Language")]
        [IconId("sign-language")]
        [IconCategory("Web Application Icons")]
        [IconCategory("Accessibility Icons")]
        SignLanguage = 0xF2A7,

        [Description("Low Vision")]
        [IconId("low-vision")]
        [IconCategory("Accessibility Icons")]
        [IconCategory("Web Application Icons")]
        LowVision = 0xF2A8,

        [Description("Viadeo")]
        [IconId("viadeo")]
        [IconCategory("Brand Icons")]
        Viadeo = 0xF2A9,

        [Description("Viadeo Square")]
        [IconId("viadeo-square")]
        [IconCategory("Brand Icons")]
        ViadeoSquare = 0xF2AA,

        [Description("Snapchat")]
        [IconId("snapchat")]
        [IconCategory("Brand Icons")]
        Snapchat = 0xF2AB,

        [Description("Snapchat Ghost")]
        [IconId("snapchat-ghost")]
        [IconCategory("Brand Icons")]
        SnapchatGhost = 0xF2AC,

        [Description("Snapchat Square")]
        [IconId("snapchat-square")]
        [IconCategory("Brand Icons")]
        SnapchatSquare = 0xF2AD,

        [Description("Pied Piper Logo")]
        [IconId("pied-piper")]
        [IconCategory("Brand Icons")]
        PiedPiper = 0xF2AE,

        [Description("First Order")]
        [IconId("first-order")]
        [IconCategory("Brand Icons")]
        FirstOrder = 0xF2B0,

        [Description("Yoast")]
        [IconId("yoast")]
        [IconCategory("Brand Icons")]
        Yoast = 0xF2B1,

        [Description("ThemeIsle")]
        [IconId("themeisle")]
        [IconCategory("Brand Icons")]
        Themeisle = 0xF2B2,

        [Description("Google Plus Official")]
        [IconId("google-plus-official")]
        [IconCategory("Brand Icons")]
        GooglePlusOfficial = 0xF2B3,

        [Description("Font Awesome")]
        [IconId("font-awesome")]
        [IconCategory("Brand Icons")]
        FontAwesome = 0xF2B4,

        [Description("Handshake Outlined")]
        [IconId("handshake-o")]
        [IconCategory("Web Application Icons")]
        HandshakeOutline = 0xF2B5,

        [Description("Envelope Open")]
        [IconId("envelope-open")]
        [IconCategory("Web Application Icons")]
        EnvelopeOpen = 0xF2B6,

        [Description("Envelope Open Outlined")]
        [IconId("envelope-open-o")]
        [IconCategory("Web Application Icons")]
        EnvelopeOutlinepenOutline = 0xF2B7,

        [Description("Linode")]
        [IconId("linode")]
        [IconCategory("Brand Icons")]
        Linode = 0xF2B8,

        [Description("Address Book")]
        [IconId("address-book")]
        [IconCategory("Web Application Icons")]
        AddressBook = 0xF2B9,

        [Description("Address Book Outlined")]
        [IconId("address-book-o")]
        [IconCategory("Web Application Icons")]
        AddressBookOutline = 0xF2BA,

        [Description("Address Card")]
        [IconId("address-card")]
        [IconCategory("Web Application Icons")]
        AddressCard = 0xF2BB,

        [Description("Address Card Outlined")]
        [IconId("address-card-o")]
        [IconCategory("Web Application Icons")]
        AddressCardOutline = 0xF2BC,

        [Description("User Circle")]
        [IconId("user-circle")]
        [IconCategory("Web Application Icons")]
        UserCircle = 0xF2BD,

        [Description("User Circle Outlined")]
        [IconId("user-circle-o")]
        [IconCategory("Web Application Icons")]
        UserCircleOutline = 0xF2BE,

        [Description("User Outlined")]
        [IconId("user-o")]
        [IconCategory("Web Application Icons")]
        UserOutline = 0xF2C0,

        [Description("Identification Badge")]
        [IconId("id-badge")]
        [IconCategory("Web Application Icons")]
        IdBadge = 0xF2C1,

        [Description("Identification Card")]
        [IconId("id-card")]
        [IconCategory("Web Application Icons")]
        IdCard = 0xF2C2,

        [Description("Identification Card Outlined")]
        [IconId("id-card-o")]
        [IconCategory("Web Application Icons")]
        IdCardOutline = 0xF2C3,

        [Description("Quora")]
        [IconId("quora")]
        [IconCategory("Brand Icons")]
        Quora = 0xF2C4,

        [Description("Free Code Camp")]
        [IconId("free-code-camp")]
        [IconCategory("Brand Icons")]
        FreeCodeCamp = 0xF2C5,

        [Description("Telegram")]
        [IconId("telegram")]
        [IconCategory("Brand Icons")]
        Telegram = 0xF2C6,

        [Description("Thermometer Full")]
        [IconId("thermometer-full")]
        [IconCategory("Web Application Icons")]
        ThermometerFull = 0xF2C7,

        [Description("Thermometer 3/4 Full")]
        [IconId("thermometer-three-quarters")]
        [IconCategory("Web Application Icons")]
        ThermometerThreeQuarters = 0xF2C8,

        [Description("Thermometer 1/2 Full")]
        [IconId("thermometer-half")]
        [IconCategory("Web Application Icons")]
        ThermometerHalf = 0xF2C9,

        [Description("Thermometer 1/4 Full")]
        [IconId("thermometer-quarter")]
        [IconCategory("Web Application Icons")]
        ThermometerQuarter = 0xF2CA,

        [Description("Thermometer Empty")]
        [IconId("thermometer-empty")]
        [IconCategory("Web Application Icons")]
        ThermometerEmpty = 0xF2CB,

        [Description("Shower")]
        [IconId("shower")]
        [IconCategory("Web Application Icons")]
        Shower = 0xF2CC,

        [Description("Bath")]
        [IconId("bath")]
        [IconCategory("Web Application Icons")]
        Bath = 0xF2CD,

        [Description("Podcast")]
        [IconId("podcast")]
        [IconCategory("Web Application Icons")]
        Podcast = 0xF2CE,

        [Description("Window Maximize")]
        [IconId("window-maximize")]
        [IconCategory("Web Application Icons")]
        WindowMaximize = 0xF2D0,

        [Description("Window Minimize")]
        [IconId("window-minimize")]
        [IconCategory("Web Application Icons")]
        WindowMinimize = 0xF2D1,

        [Description("Window Restore")]
        [IconId("window-restore")]
        [IconCategory("Web Application Icons")]
        WindowRestore = 0xF2D2,

        [Description("Window Close")]
        [IconId("window-close")]
        [IconCategory("Web Application Icons")]
        WindowClose = 0xF2D3,

        [Description("Window Close Outline")]
        [IconId("window-close-o")]
        [IconCategory("Web Application Icons")]
        WindowCloseOutline = 0xF2D4,

        [Description("Bandcamp")]
        [IconId("bandcamp")]
        [IconCategory("Brand Icons")]
        Bandcamp = 0xF2D5,

        [Description("Grav")]
        [IconId("grav")]
        [IconCategory("Brand Icons")]
        Grav = 0xF2D6,

        [Description("Etsy")]
        [IconId("etsy")]
        [IconCategory("Brand Icons")]
        Etsy = 0xF2D7,

        [Description("IMDB")]
        [IconId("imdb")]
        [IconCategory("Brand Icons")]
        Imdb = 0xF2D8,

        [Description("Ravelry")]
        [IconId("ravelry")]
        [IconCategory("Brand Icons")]
        Ravelry = 0xF2D9,

        [Description("Eercast")]
        [IconId("eercast")]
        [IconCategory("Brand Icons")]
        Eercast = 0xF2DA,

        [Description("Microchip")]
        [IconId("microchip")]
        [IconCategory("Web Application Icons")]
        Microchip = 0xF2DB,

        [Description("Snowflake Outlined")]
        [IconId("snowflake-o")]
        [IconCategory("Web Application Icons")]
        SnowflakeOutline = 0xF2DC,

        [Description("Superpowers")]
        [IconId("superpowers")]
        [IconCategory("Brand Icons")]
        Superpowers = 0xF2DD,

        [Description("WPExplorer")]
        [IconId("wpexplorer")]
        [IconCategory("Brand Icons")]
        Wpexplorer = 0xF2DE,

        [Description("Meetup")]
        [IconId("meetup")]
        [IconCategory("Brand Icons")]
        Meetup = 0xF2E0,
    }
}
