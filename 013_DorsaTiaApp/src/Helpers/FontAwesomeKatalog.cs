/*
 * Turns the pipe-delimited text table embedded in this class into two cached lists of
 * FontAwesomeSymbol entries, and exposes the path Avalonia uses to load the embedded font. The
 * first read of Alle or VonTd8Verschluckt calls Aufbauen, which fills both backing fields in one
 * pass; after that, both properties only read the cached lists. Aufbauen splits the text into rows
 * and fields, sorts the rows by their first field, and sends each row to one of the two lists
 * depending on whether it has a non-empty seventh field. It then repeats each row once per
 * category entry, as often as its count says. Rubriken reads through Alle, so it can also trigger
 * the build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
 
namespace DorsaTia.App.Helpers;
 
/// <summary>
/// Katalog der Symbole, die FontAwesome.otf den einzelnen Codepunkten zuweist.
/// </summary>
/// <remarks>
/// Eine Zeile der Tabelle unten beschreibt einen Codepunkt. Die Rubriken und Aliase einer Zeile werden diesem einen Codepunkt zugeordnet.
/// </remarks>
public static class FontAwesomeKatalog
{
    /// <summary>
    /// Adresse, unter der Avalonia die in die App eingebettete Schrift findet.
    /// </summary>
    public const string FontFamilyUri = "avares://DorsaTia.App/Assets/Fonts/FontAwesome.otf#FontAwesome";
 
    /// <summary>
    /// Tabelle als Text, aus der beim ersten Zugriff die Listen aufgebaut werden. Ein senkrechter Strich (|)
    /// trennt die Felder, ein Semikolon die Einträge innerhalb eines Feldes, ein Zeilenumbruch schließt den Eintrag ab.
    /// Ein leeres Feld hat keine Rubrik oder keinen Alias, ein fehlendes letztes Feld entfällt.
    /// </summary>
    /// <remarks>
    /// Name|Codepunkt|Anzahl|Anzeigename|Rubriken|Alias|weiterer Alias
    /// </remarks>
    private const string Tabelle = @"Glass|F000|1|Glass|Web Application Icons|glass
Music|F001|1|Music|Web Application Icons|music
Search|F002|1|Search|Web Application Icons|search
EnvelopeOutline|F003|1|Envelope Outlined|Web Application Icons|envelope-o
Heart|F004|1|Heart|Medical Icons;Web Application Icons|heart
Star|F005|1|Star|Web Application Icons|star
StarOutline|F006|1|Star Outlined|Web Application Icons|star-o
User|F007|1|User|Web Application Icons|user
Film|F008|1|Film|Web Application Icons|film
ThLarge|F009|1|th-large|Text Editor Icons|th-large
Th|F00A|1|th|Text Editor Icons|th
ThList|F00B|1|th-list|Text Editor Icons|th-list
Check|F00C|1|Check|Web Application Icons|check
Times|F00D|3|Times|Web Application Icons|times
SearchPlus|F00E|1|Search Plus|Web Application Icons|search-plus
SearchMinus|F010|1|Search Minus|Web Application Icons|search-minus
PowerOff|F011|1|Power Off|Web Application Icons|power-off
Signal|F012|1|signal|Web Application Icons|signal
Cog|F013|2|cog|Spinner Icons;Web Application Icons|cog
TrashOutline|F014|1|Trash Outlined|Web Application Icons|trash-o
Home|F015|1|home|Web Application Icons|home
FileOutline|F016|1|File Outlined|Text Editor Icons;File Type Icons|file-o
ClockOutline|F017|1|Clock Outlined|Web Application Icons|clock-o
Road|F018|1|road|Web Application Icons|road
Download|F019|1|Download|Web Application Icons|download
ArrowCircleOutlineDown|F01A|1|Arrow Circle Outlined Down|Directional Icons|arrow-circle-o-down
ArrowCircleOutlineUp|F01B|1|Arrow Circle Outlined Up|Directional Icons|arrow-circle-o-up
Inbox|F01C|1|inbox|Web Application Icons|inbox
PlayCircleOutline|F01D|1|Play Circle Outlined|Video Player Icons|play-circle-o
Repeat|F01E|2|Repeat|Text Editor Icons|repeat
Refresh|F021|1|refresh|Web Application Icons;Spinner Icons|refresh
ListAlt|F022|1|list-alt|Text Editor Icons|list-alt
Lock|F023|1|lock|Web Application Icons|lock
Flag|F024|1|flag|Web Application Icons|flag
Headphones|F025|1|headphones|Web Application Icons|headphones
VolumeOff|F026|1|volume-off|Web Application Icons|volume-off
VolumeDown|F027|1|volume-down|Web Application Icons|volume-down
VolumeUp|F028|1|volume-up|Web Application Icons|volume-up
Qrcode|F029|1|qrcode|Web Application Icons|qrcode
Barcode|F02A|1|barcode|Web Application Icons|barcode
Tag|F02B|1|tag|Web Application Icons|tag
Tags|F02C|1|tags|Web Application Icons|tags
Book|F02D|1|book|Web Application Icons|book
Bookmark|F02E|1|bookmark|Web Application Icons|bookmark
Print|F02F|1|print|Web Application Icons|print
Camera|F030|1|camera|Web Application Icons|camera
Font|F031|1|font|Text Editor Icons|font
Bold|F032|1|bold|Text Editor Icons|bold
Italic|F033|1|italic|Text Editor Icons|italic
TextHeight|F034|1|text-height|Text Editor Icons|text-height
TextWidth|F035|1|text-width|Text Editor Icons|text-width
AlignLeft|F036|1|align-left|Text Editor Icons|align-left
AlignCenter|F037|1|align-center|Text Editor Icons|align-center
AlignRight|F038|1|align-right|Text Editor Icons|align-right
AlignJustify|F039|1|align-justify|Text Editor Icons|align-justify
List|F03A|1|list|Text Editor Icons|list
Outdent|F03B|2|Outdent|Text Editor Icons|outdent|Dedent
Indent|F03C|1|Indent|Text Editor Icons|indent
VideoCamera|F03D|1|Video Camera|Web Application Icons|video-camera
PictureOutline|F03E|3|Picture Outlined|Web Application Icons|picture-o
Pencil|F040|1|pencil|Web Application Icons|pencil
MapMarker|F041|1|map-marker|Web Application Icons|map-marker
Adjust|F042|1|adjust|Web Application Icons|adjust
Tint|F043|1|tint|Web Application Icons|tint
PencilSquareOutline|F044|2|Pencil Square Outlined|Web Application Icons|pencil-square-o
ShareSquareOutline|F045|1|Share Square Outlined|Web Application Icons|share-square-o
CheckSquareOutline|F046|1|Check Square Outlined|Form Control Icons;Web Application Icons|check-square-o
Arrows|F047|1|Arrows|Web Application Icons;Directional Icons|arrows
StepBackward|F048|1|step-backward|Video Player Icons|step-backward
FastBackward|F049|1|fast-backward|Video Player Icons|fast-backward
Backward|F04A|1|backward|Video Player Icons|backward
Play|F04B|1|play|Video Player Icons|play
Pause|F04C|1|pause|Video Player Icons|pause
Stop|F04D|1|stop|Video Player Icons|stop
Forward|F04E|1|forward|Video Player Icons|forward
FastForward|F050|1|fast-forward|Video Player Icons|fast-forward
StepForward|F051|1|step-forward|Video Player Icons|step-forward
Eject|F052|1|eject|Video Player Icons|eject
ChevronLeft|F053|1|chevron-left|Directional Icons|chevron-left
ChevronRight|F054|1|chevron-right|Directional Icons|chevron-right
PlusCircle|F055|1|Plus Circle|Web Application Icons|plus-circle
MinusCircle|F056|1|Minus Circle|Web Application Icons|minus-circle
TimesCircle|F057|1|Times Circle|Web Application Icons|times-circle
CheckCircle|F058|1|Check Circle|Web Application Icons|check-circle
QuestionCircle|F059|1|Question Circle|Web Application Icons|question-circle
InfoCircle|F05A|1|Info Circle|Web Application Icons|info-circle
Crosshairs|F05B|1|Crosshairs|Web Application Icons|crosshairs
TimesCircleOutline|F05C|1|Times Circle Outlined|Web Application Icons|times-circle-o
CheckCircleOutline|F05D|1|Check Circle Outlined|Web Application Icons|check-circle-o
Ban|F05E|1|ban|Web Application Icons|ban
ArrowLeft|F060|1|arrow-left|Directional Icons|arrow-left
ArrowRight|F061|1|arrow-right|Directional Icons|arrow-right
ArrowUp|F062|1|arrow-up|Directional Icons|arrow-up
ArrowDown|F063|1|arrow-down|Directional Icons|arrow-down
Share|F064|2|Share|Web Application Icons|share
Expand|F065|1|Expand|Video Player Icons|expand
Compress|F066|1|Compress|Video Player Icons|compress
Plus|F067|1|plus|Web Application Icons|plus
Minus|F068|1|minus|Web Application Icons|minus
Asterisk|F069|1|asterisk|Web Application Icons|asterisk
ExclamationCircle|F06A|1|Exclamation Circle|Web Application Icons|exclamation-circle
Gift|F06B|1|gift|Web Application Icons|gift
Leaf|F06C|1|leaf|Web Application Icons|leaf
Fire|F06D|1|fire|Web Application Icons|fire
Eye|F06E|1|Eye|Web Application Icons|eye
EyeSlash|F070|1|Eye Slash|Web Application Icons|eye-slash
ExclamationTriangle|F071|2|Exclamation Triangle|Web Application Icons|exclamation-triangle
Plane|F072|1|plane|Web Application Icons;Transportation Icons|plane
Calendar|F073|1|calendar|Web Application Icons|calendar
Random|F074|1|random|Web Application Icons;Video Player Icons|random
Comment|F075|1|comment|Web Application Icons|comment
Magnet|F076|1|magnet|Web Application Icons|magnet
ChevronUp|F077|1|chevron-up|Directional Icons|chevron-up
ChevronDown|F078|1|chevron-down|Directional Icons|chevron-down
Retweet|F079|1|retweet|Web Application Icons|retweet
ShoppingCart|F07A|1|shopping-cart|Web Application Icons|shopping-cart
Folder|F07B|1|Folder|Web Application Icons|folder
FolderOpen|F07C|1|Folder Open|Web Application Icons|folder-open
ArrowsV|F07D|1|Arrows Vertical|Web Application Icons;Directional Icons|arrows-v
ArrowsH|F07E|1|Arrows Horizontal|Directional Icons;Web Application Icons|arrows-h
BarChart|F080|2|Bar Chart|Chart Icons;Web Application Icons|bar-chart
TwitterSquare|F081|1|Twitter Square|Brand Icons|twitter-square
FacebookSquare|F082|1|Facebook Square|Brand Icons|facebook-square
CameraRetro|F083|1|camera-retro|Web Application Icons|camera-retro
Key|F084|1|key|Web Application Icons|key
Cogs|F085|2|cogs|Web Application Icons|cogs
Comments|F086|1|comments|Web Application Icons|comments
ThumbsOutlineUp|F087|1|Thumbs Up Outlined|Hand Icons;Web Application Icons|thumbs-o-up
ThumbsOutlineDown|F088|1|Thumbs Down Outlined|Web Application Icons;Hand Icons|thumbs-o-down
StarHalf|F089|1|star-half|Web Application Icons|star-half
HeartOutline|F08A|1|Heart Outlined|Medical Icons;Web Application Icons|heart-o
SignOut|F08B|1|Sign Out|Web Application Icons|sign-out
LinkedinSquare|F08C|1|LinkedIn Square|Brand Icons|linkedin-square
ThumbTack|F08D|1|Thumb Tack|Web Application Icons|thumb-tack
ExternalLink|F08E|1|External Link|Web Application Icons|external-link
SignIn|F090|1|Sign In|Web Application Icons|sign-in
Trophy|F091|1|trophy|Web Application Icons|trophy
GithubSquare|F092|1|GitHub Square|Brand Icons|github-square
Upload|F093|1|Upload|Web Application Icons|upload
LemonOutline|F094|1|Lemon Outlined|Web Application Icons|lemon-o
Phone|F095|1|Phone|Web Application Icons|phone
SquareOutline|F096|1|Square Outlined|Web Application Icons;Form Control Icons|square-o
BookmarkOutline|F097|1|Bookmark Outlined|Web Application Icons|bookmark-o
PhoneSquare|F098|1|Phone Square|Web Application Icons|phone-square
Twitter|F099|1|Twitter|Brand Icons|twitter
Facebook|F09A|2|Facebook|Brand Icons|facebook|FacebookF
Github|F09B|1|GitHub|Brand Icons|github
Unlock|F09C|1|unlock|Web Application Icons|unlock
CreditCard|F09D|1|credit-card|Web Application Icons;Payment Icons|credit-card
Rss|F09E|2|rss|Web Application Icons|rss|Feed
HddOutline|F0A0|1|HDD|Web Application Icons|hdd-o
Bullhorn|F0A1|1|bullhorn|Web Application Icons|bullhorn
BellOutline|F0A2|1|Bell Outlined|Web Application Icons|bell-o
Certificate|F0A3|1|certificate|Web Application Icons|certificate
HandOutlineRight|F0A4|1|Hand Outlined Right|Directional Icons;Hand Icons|hand-o-right
HandOutlineLeft|F0A5|1|Hand Outlined Left|Directional Icons;Hand Icons|hand-o-left
HandOutlineUp|F0A6|1|Hand Outlined Up|Hand Icons;Directional Icons|hand-o-up
HandOutlineDown|F0A7|1|Hand Outlined Down|Directional Icons;Hand Icons|hand-o-down
ArrowCircleLeft|F0A8|1|Arrow Circle Left|Directional Icons|arrow-circle-left
ArrowCircleRight|F0A9|1|Arrow Circle Right|Directional Icons|arrow-circle-right
ArrowCircleUp|F0AA|1|Arrow Circle Up|Directional Icons|arrow-circle-up
ArrowCircleDown|F0AB|1|Arrow Circle Down|Directional Icons|arrow-circle-down
Globe|F0AC|1|Globe|Web Application Icons|globe
Wrench|F0AD|1|Wrench|Web Application Icons|wrench
Tasks|F0AE|1|Tasks|Web Application Icons|tasks
Filter|F0B0|1|Filter|Web Application Icons|filter
Briefcase|F0B1|1|Briefcase|Web Application Icons|briefcase
ArrowsAlt|F0B2|1|Arrows Alt|Video Player Icons;Directional Icons|arrows-alt
Users|F0C0|2|Users|Web Application Icons|users
Link|F0C1|2|Link|Text Editor Icons|link|Chain
Cloud|F0C2|1|Cloud|Web Application Icons|cloud
Flask|F0C3|1|Flask|Web Application Icons|flask
Scissors|F0C4|2|Scissors|Text Editor Icons|scissors
FilesOutline|F0C5|2|Files Outlined|Text Editor Icons|files-o|Copy
Paperclip|F0C6|1|Paperclip|Text Editor Icons|paperclip
FloppyOutline|F0C7|2|Floppy Outlined|Text Editor Icons|floppy-o
Square|F0C8|1|Square|Web Application Icons;Form Control Icons|square
Bars|F0C9|3|Bars|Web Application Icons|bars
ListUl|F0CA|1|list-ul|Text Editor Icons|list-ul
ListOl|F0CB|1|list-ol|Text Editor Icons|list-ol
Strikethrough|F0CC|1|Strikethrough|Text Editor Icons|strikethrough
Underline|F0CD|1|Underline|Text Editor Icons|underline
Table|F0CE|1|table|Text Editor Icons|table
Magic|F0D0|1|magic|Web Application Icons|magic
Truck|F0D1|1|truck|Web Application Icons;Transportation Icons|truck
Pinterest|F0D2|1|Pinterest|Brand Icons|pinterest
PinterestSquare|F0D3|1|Pinterest Square|Brand Icons|pinterest-square
GooglePlusSquare|F0D4|1|Google Plus Square|Brand Icons|google-plus-square
GooglePlus|F0D5|1|Google Plus|Brand Icons|google-plus
Money|F0D6|1|Money|Web Application Icons;Currency Icons|money
CaretDown|F0D7|1|Caret Down|Directional Icons|caret-down
CaretUp|F0D8|1|Caret Up|Directional Icons|caret-up
CaretLeft|F0D9|1|Caret Left|Directional Icons|caret-left
CaretRight|F0DA|1|Caret Right|Directional Icons|caret-right
Columns|F0DB|1|Columns|Text Editor Icons|columns
Sort|F0DC|2|Sort|Web Application Icons|sort
SortDesc|F0DD|2|Sort Descending|Web Application Icons|sort-desc
SortAsc|F0DE|2|Sort Ascending|Web Application Icons|sort-asc|SortUp
Envelope|F0E0|1|Envelope|Web Application Icons|envelope
Linkedin|F0E1|1|LinkedIn|Brand Icons|linkedin
Undo|F0E2|2|Undo|Text Editor Icons|undo|RotateLeft
Gavel|F0E3|2|Gavel|Web Application Icons|gavel|Legal
Tachometer|F0E4|2|Tachometer|Web Application Icons|tachometer
CommentOutline|F0E5|1|comment-o|Web Application Icons|comment-o
CommentsOutline|F0E6|1|comments-o|Web Application Icons|comments-o
Bolt|F0E7|2|Lightning Bolt|Web Application Icons|bolt|Flash
Sitemap|F0E8|1|Sitemap|Web Application Icons|sitemap
Umbrella|F0E9|1|Umbrella|Web Application Icons|umbrella
Clipboard|F0EA|2|Clipboard|Text Editor Icons|clipboard|Paste
LightbulbOutline|F0EB|1|Lightbulb Outlined|Web Application Icons|lightbulb-o
Exchange|F0EC|1|Exchange|Directional Icons;Web Application Icons|exchange
CloudDownload|F0ED|1|Cloud Download|Web Application Icons|cloud-download
CloudUpload|F0EE|1|Cloud Upload|Web Application Icons|cloud-upload
UserMd|F0F0|1|user-md|Medical Icons|user-md
Stethoscope|F0F1|1|Stethoscope|Medical Icons|stethoscope
Suitcase|F0F2|1|Suitcase|Web Application Icons|suitcase
Bell|F0F3|1|bell|Web Application Icons|bell
Coffee|F0F4|1|Coffee|Web Application Icons|coffee
Cutlery|F0F5|1|Cutlery|Web Application Icons|cutlery
FileTextOutline|F0F6|1|File Text Outlined|File Type Icons;Text Editor Icons|file-text-o
BuildingOutline|F0F7|1|Building Outlined|Web Application Icons|building-o
HospitalOutline|F0F8|1|hospital Outlined|Medical Icons|hospital-o
Ambulance|F0F9|1|ambulance|Transportation Icons;Medical Icons|ambulance
Medkit|F0FA|1|medkit|Medical Icons|medkit
FighterJet|F0FB|1|fighter-jet|Transportation Icons;Web Application Icons|fighter-jet
Beer|F0FC|1|beer|Web Application Icons|beer
HSquare|F0FD|1|H Square|Medical Icons|h-square
PlusSquare|F0FE|1|Plus Square|Medical Icons;Form Control Icons;Web Application Icons|plus-square
AngleDoubleLeft|F100|1|Angle Double Left|Directional Icons|angle-double-left
AngleDoubleRight|F101|1|Angle Double Right|Directional Icons|angle-double-right
AngleDoubleUp|F102|1|Angle Double Up|Directional Icons|angle-double-up
AngleDoubleDown|F103|1|Angle Double Down|Directional Icons|angle-double-down
AngleLeft|F104|1|angle-left|Directional Icons|angle-left
AngleRight|F105|1|angle-right|Directional Icons|angle-right
AngleUp|F106|1|angle-up|Directional Icons|angle-up
AngleDown|F107|1|angle-down|Directional Icons|angle-down
Desktop|F108|1|Desktop|Web Application Icons|desktop
Laptop|F109|1|Laptop|Web Application Icons|laptop
Tablet|F10A|1|tablet|Web Application Icons|tablet
Mobile|F10B|2|Mobile Phone|Web Application Icons|mobile
CircleOutline|F10C|1|Circle Outlined|Web Application Icons;Form Control Icons|circle-o
QuoteLeft|F10D|1|quote-left|Web Application Icons|quote-left
QuoteRight|F10E|1|quote-right|Web Application Icons|quote-right
Spinner|F110|1|Spinner|Web Application Icons;Spinner Icons|spinner
Circle|F111|1|Circle|Form Control Icons;Web Application Icons|circle
Reply|F112|2|Reply|Web Application Icons|reply|MailReply
GithubAlt|F113|1|GitHub Alt|Brand Icons|github-alt
FolderOutline|F114|1|Folder Outlined|Web Application Icons|folder-o
FolderOutlinepenOutline|F115|1|Folder Open Outlined|Web Application Icons|folder-open-o
SmileOutline|F118|1|Smile Outlined|Web Application Icons|smile-o
FrownOutline|F119|1|Frown Outlined|Web Application Icons|frown-o
MehOutline|F11A|1|Meh Outlined|Web Application Icons|meh-o
Gamepad|F11B|1|Gamepad|Web Application Icons|gamepad
KeyboardOutline|F11C|1|Keyboard Outlined|Web Application Icons|keyboard-o
FlagOutline|F11D|1|Flag Outlined|Web Application Icons|flag-o
FlagCheckered|F11E|1|flag-checkered|Web Application Icons|flag-checkered
Terminal|F120|1|Terminal|Web Application Icons|terminal
Code|F121|1|Code|Web Application Icons|code
ReplyAll|F122|2|reply-all|Web Application Icons|reply-all
StarHalfOutline|F123|3|Star Half Outlined|Web Application Icons|star-half-o
LocationArrow|F124|1|location-arrow|Web Application Icons|location-arrow
Crop|F125|1|crop|Web Application Icons|crop
CodeFork|F126|1|code-fork|Web Application Icons|code-fork
ChainBroken|F127|2|Chain Broken|Text Editor Icons|chain-broken
Question|F128|1|Question|Web Application Icons|question
Info|F129|1|Info|Web Application Icons|info
Exclamation|F12A|1|exclamation|Web Application Icons|exclamation
Superscript|F12B|1|superscript|Text Editor Icons|superscript
Subscript|F12C|1|subscript|Text Editor Icons|subscript
Eraser|F12D|1|eraser|Text Editor Icons;Web Application Icons|eraser
PuzzlePiece|F12E|1|Puzzle Piece|Web Application Icons|puzzle-piece
Microphone|F130|1|microphone|Web Application Icons|microphone
MicrophoneSlash|F131|1|Microphone Slash|Web Application Icons|microphone-slash
Shield|F132|1|shield|Web Application Icons|shield
CalendarOutline|F133|1|calendar-o|Web Application Icons|calendar-o
FireExtinguisher|F134|1|fire-extinguisher|Web Application Icons|fire-extinguisher
Rocket|F135|1|rocket|Web Application Icons;Transportation Icons|rocket
Maxcdn|F136|1|MaxCDN|Brand Icons|maxcdn
ChevronCircleLeft|F137|1|Chevron Circle Left|Directional Icons|chevron-circle-left
ChevronCircleRight|F138|1|Chevron Circle Right|Directional Icons|chevron-circle-right
ChevronCircleUp|F139|1|Chevron Circle Up|Directional Icons|chevron-circle-up
ChevronCircleDown|F13A|1|Chevron Circle Down|Directional Icons|chevron-circle-down
Html5|F13B|1|HTML 5 Logo|Brand Icons|html5
Css3|F13C|1|CSS 3 Logo|Brand Icons|css3
Anchor|F13D|1|Anchor|Web Application Icons|anchor
UnlockAlt|F13E|1|Unlock Alt|Web Application Icons|unlock-alt
Bullseye|F140|1|Bullseye|Web Application Icons|bullseye
EllipsisH|F141|1|Ellipsis Horizontal|Web Application Icons|ellipsis-h
EllipsisV|F142|1|Ellipsis Vertical|Web Application Icons|ellipsis-v
RssSquare|F143|1|RSS Square|Web Application Icons|rss-square
PlayCircle|F144|1|Play Circle|Video Player Icons|play-circle
Ticket|F145|1|Ticket|Web Application Icons|ticket
MinusSquare|F146|1|Minus Square|Web Application Icons;Form Control Icons|minus-square
MinusSquareOutline|F147|1|Minus Square Outlined|Web Application Icons;Form Control Icons|minus-square-o
LevelUp|F148|1|Level Up|Web Application Icons|level-up
LevelDown|F149|1|Level Down|Web Application Icons|level-down
CheckSquare|F14A|1|Check Square|Web Application Icons;Form Control Icons|check-square
PencilSquare|F14B|1|Pencil Square|Web Application Icons|pencil-square
ExternalLinkSquare|F14C|1|External Link Square|Web Application Icons|external-link-square
ShareSquare|F14D|1|Share Square|Web Application Icons|share-square
Compass|F14E|1|Compass|Web Application Icons|compass
CaretSquareOutlineDown|F150|2|Caret Square Outlined Down|Directional Icons;Web Application Icons|caret-square-o-down
CaretSquareOutlineUp|F151|2|Caret Square Outlined Up|Web Application Icons;Directional Icons|caret-square-o-up
CaretSquareOutlineRight|F152|2|Caret Square Outlined Right|Directional Icons;Web Application Icons|caret-square-o-right|ToggleRight
Eur|F153|2|Euro (EUR)|Currency Icons|eur
Gbp|F154|1|GBP|Currency Icons|gbp
Usd|F155|2|US Dollar|Currency Icons|usd|Dollar
Inr|F156|2|Indian Rupee (INR)|Currency Icons|inr|Rupee
Jpy|F157|4|Japanese Yen (JPY)|Currency Icons|jpy|Cny
Rub|F158|3|Russian Ruble (RUB)|Currency Icons|rub|Rouble
Krw|F159|2|Korean Won (KRW)|Currency Icons|krw|Won
Btc|F15A|2|Bitcoin (BTC)|Brand Icons;Currency Icons|btc|Bitcoin
File|F15B|1|File|File Type Icons;Text Editor Icons|file
FileText|F15C|1|File Text|Text Editor Icons;File Type Icons|file-text
SortAlphaAsc|F15D|1|Sort Alpha Ascending|Web Application Icons|sort-alpha-asc
SortAlphaDesc|F15E|1|Sort Alpha Descending|Web Application Icons|sort-alpha-desc
SortAmountAsc|F160|1|Sort Amount Ascending|Web Application Icons|sort-amount-asc
SortAmountDesc|F161|1|Sort Amount Descending|Web Application Icons|sort-amount-desc
SortNumericAsc|F162|1|Sort Numeric Ascending|Web Application Icons|sort-numeric-asc
SortNumericDesc|F163|1|Sort Numeric Descending|Web Application Icons|sort-numeric-desc
ThumbsUp|F164|1|thumbs-up|Hand Icons;Web Application Icons|thumbs-up
ThumbsDown|F165|1|thumbs-down|Web Application Icons;Hand Icons|thumbs-down
YoutubeSquare|F166|1|YouTube Square|Brand Icons|youtube-square
Youtube|F167|1|YouTube|Brand Icons|youtube
Xing|F168|1|Xing|Brand Icons|xing
XingSquare|F169|1|Xing Square|Brand Icons|xing-square
YoutubePlay|F16A|1|YouTube Play|Video Player Icons;Brand Icons|youtube-play
Dropbox|F16B|1|Dropbox|Brand Icons|dropbox
StackOverflow|F16C|1|Stack Overflow|Brand Icons|stack-overflow
Instagram|F16D|1|Instagram|Brand Icons|instagram
Flickr|F16E|1|Flickr|Brand Icons|flickr
Adn|F170|1|App.net|Brand Icons|adn
Bitbucket|F171|1|Bitbucket|Brand Icons|bitbucket
BitbucketSquare|F172|1|Bitbucket Square|Brand Icons|bitbucket-square
Tumblr|F173|1|Tumblr|Brand Icons|tumblr
TumblrSquare|F174|1|Tumblr Square|Brand Icons|tumblr-square
LongArrowDown|F175|1|Long Arrow Down|Directional Icons|long-arrow-down
LongArrowUp|F176|1|Long Arrow Up|Directional Icons|long-arrow-up
LongArrowLeft|F177|1|Long Arrow Left|Directional Icons|long-arrow-left
LongArrowRight|F178|1|Long Arrow Right|Directional Icons|long-arrow-right
Apple|F179|1|Apple|Brand Icons|apple
Windows|F17A|1|Windows|Brand Icons|windows
Android|F17B|1|Android|Brand Icons|android
Linux|F17C|1|Linux|Brand Icons|linux
Dribbble|F17D|1|Dribbble|Brand Icons|dribbble
Skype|F17E|1|Skype|Brand Icons|skype
Foursquare|F180|1|Foursquare|Brand Icons|foursquare
Trello|F181|1|Trello|Brand Icons|trello
Female|F182|1|Female|Web Application Icons|female
Male|F183|1|Male|Web Application Icons|male
Gratipay|F184|2|Gratipay (Gittip)|Brand Icons|gratipay
SunOutline|F185|1|Sun Outlined|Web Application Icons|sun-o
MoonOutline|F186|1|Moon Outlined|Web Application Icons|moon-o
Archive|F187|1|Archive|Web Application Icons|archive
Bug|F188|1|Bug|Web Application Icons|bug
Vk|F189|1|VK|Brand Icons|vk
Weibo|F18A|1|Weibo|Brand Icons|weibo
Renren|F18B|1|Renren|Brand Icons|renren
Pagelines|F18C|1|Pagelines|Brand Icons|pagelines
StackExchange|F18D|1|Stack Exchange|Brand Icons|stack-exchange
ArrowCircleOutlineRight|F18E|1|Arrow Circle Outlined Right|Directional Icons|arrow-circle-o-right
ArrowCircleOutlineLeft|F190|1|Arrow Circle Outlined Left|Directional Icons|arrow-circle-o-left
CaretSquareOutlineLeft|F191|2|Caret Square Outlined Left|Directional Icons;Web Application Icons|caret-square-o-left
DotCircleOutline|F192|1|Dot Circle Outlined|Web Application Icons;Form Control Icons|dot-circle-o
Wheelchair|F193|1|Wheelchair|Accessibility Icons;Transportation Icons;Medical Icons;Web Application Icons|wheelchair
VimeoSquare|F194|1|Vimeo Square|Brand Icons|vimeo-square
Try|F195|2|Turkish Lira (TRY)|Currency Icons|try
PlusSquareOutline|F196|1|Plus Square Outlined|Web Application Icons;Form Control Icons|plus-square-o
SpaceShuttle|F197|1|Space Shuttle|Web Application Icons;Transportation Icons|space-shuttle
Slack|F198|1|Slack Logo|Brand Icons|slack
EnvelopeSquare|F199|1|Envelope Square|Web Application Icons|envelope-square
Wordpress|F19A|1|WordPress Logo|Brand Icons|wordpress
Openid|F19B|1|OpenID|Brand Icons|openid
University|F19C|3|University|Web Application Icons|university|Institution
GraduationCap|F19D|2|Graduation Cap|Web Application Icons|graduation-cap
Yahoo|F19E|1|Yahoo Logo|Brand Icons|yahoo
Google|F1A0|1|Google Logo|Brand Icons|google
Reddit|F1A1|1|reddit Logo|Brand Icons|reddit
RedditSquare|F1A2|1|reddit Square|Brand Icons|reddit-square
StumbleuponCircle|F1A3|1|StumbleUpon Circle|Brand Icons|stumbleupon-circle
Stumbleupon|F1A4|1|StumbleUpon Logo|Brand Icons|stumbleupon
Delicious|F1A5|1|Delicious Logo|Brand Icons|delicious
Digg|F1A6|1|Digg Logo|Brand Icons|digg
PiedPiperPp|F1A7|1|Pied Piper PP Logo (Old)|Brand Icons|pied-piper-pp
PiedPiperAlt|F1A8|1|Pied Piper Alternate Logo|Brand Icons|pied-piper-alt
Drupal|F1A9|1|Drupal Logo|Brand Icons|drupal
Joomla|F1AA|1|Joomla Logo|Brand Icons|joomla
Language|F1AB|1|Language|Web Application Icons|language
Fax|F1AC|1|Fax|Web Application Icons|fax
Building|F1AD|1|Building|Web Application Icons|building
Child|F1AE|1|Child|Web Application Icons|child
Paw|F1B0|1|Paw|Web Application Icons|paw
Spoon|F1B1|1|spoon|Web Application Icons|spoon
Cube|F1B2|1|Cube|Web Application Icons|cube
Cubes|F1B3|1|Cubes|Web Application Icons|cubes
Behance|F1B4|1|Behance|Brand Icons|behance
BehanceSquare|F1B5|1|Behance Square|Brand Icons|behance-square
Steam|F1B6|1|Steam|Brand Icons|steam
SteamSquare|F1B7|1|Steam Square|Brand Icons|steam-square
Recycle|F1B8|1|Recycle|Web Application Icons|recycle
Car|F1B9|2|Car|Transportation Icons;Web Application Icons|car|Automobile
Taxi|F1BA|2|Taxi|Web Application Icons;Transportation Icons|taxi
Tree|F1BB|1|Tree|Web Application Icons|tree
Spotify|F1BC|1|Spotify|Brand Icons|spotify
Deviantart|F1BD|1|deviantART|Brand Icons|deviantart
Soundcloud|F1BE|1|SoundCloud|Brand Icons|soundcloud
Database|F1C0|1|Database|Web Application Icons|database
FilePdfOutline|F1C1|1|PDF File Outlined|File Type Icons;Web Application Icons|file-pdf-o
FileWordOutline|F1C2|1|Word File Outlined|Web Application Icons;File Type Icons|file-word-o
FileExcelOutline|F1C3|1|Excel File Outlined|File Type Icons;Web Application Icons|file-excel-o
FilePowerpointOutline|F1C4|1|Powerpoint File Outlined|Web Application Icons;File Type Icons|file-powerpoint-o
FileImageOutline|F1C5|3|Image File Outlined|Web Application Icons;File Type Icons|file-image-o|FilePhotoOutline
FileArchiveOutline|F1C6|2|Archive File Outlined|File Type Icons;Web Application Icons|file-archive-o|FileZipOutline
FileAudioOutline|F1C7|2|Audio File Outlined|File Type Icons;Web Application Icons|file-audio-o|FileSoundOutline
FileVideoOutline|F1C8|2|Video File Outlined|Web Application Icons;File Type Icons|file-video-o
FileCodeOutline|F1C9|1|Code File Outlined|Web Application Icons;File Type Icons|file-code-o
Vine|F1CA|1|Vine|Brand Icons|vine
Codepen|F1CB|1|Codepen|Brand Icons|codepen
Jsfiddle|F1CC|1|jsFiddle|Brand Icons|jsfiddle
LifeRing|F1CD|5|Life Ring|Web Application Icons|life-ring
CircleOutlineNotch|F1CE|1|Circle Outlined Notched|Web Application Icons;Spinner Icons|circle-o-notch
Rebel|F1D0|3|Rebel Alliance|Brand Icons|rebel|Ra
Empire|F1D1|2|Galactic Empire|Brand Icons|empire
GitSquare|F1D2|1|Git Square|Brand Icons|git-square
Git|F1D3|1|Git|Brand Icons|git
HackerNews|F1D4|3|Hacker News|Brand Icons|hacker-news|YCombinatorSquare
TencentWeibo|F1D5|1|Tencent Weibo|Brand Icons|tencent-weibo
Qq|F1D6|1|QQ|Brand Icons|qq
Weixin|F1D7|2|Weixin (WeChat)|Brand Icons|weixin|Wechat
PaperPlane|F1D8|2|Paper Plane|Web Application Icons|paper-plane|Send
PaperPlaneOutline|F1D9|2|Paper Plane Outlined|Web Application Icons|paper-plane-o|SendOutline
History|F1DA|1|History|Web Application Icons|history
CircleThin|F1DB|1|Circle Outlined Thin|Web Application Icons|circle-thin
Header|F1DC|1|header|Text Editor Icons|header
Paragraph|F1DD|1|paragraph|Text Editor Icons|paragraph
Sliders|F1DE|1|Sliders|Web Application Icons|sliders
ShareAlt|F1E0|1|Share Alt|Brand Icons;Web Application Icons|share-alt
ShareAltSquare|F1E1|1|Share Alt Square|Brand Icons;Web Application Icons|share-alt-square
Bomb|F1E2|1|Bomb|Web Application Icons|bomb
FutbolOutline|F1E3|2|Futbol Outlined|Web Application Icons|futbol-o
Tty|F1E4|1|TTY|Accessibility Icons;Web Application Icons|tty
Binoculars|F1E5|1|Binoculars|Web Application Icons|binoculars
Plug|F1E6|1|Plug|Web Application Icons|plug
Slideshare|F1E7|1|Slideshare|Brand Icons|slideshare
Twitch|F1E8|1|Twitch|Brand Icons|twitch
Yelp|F1E9|1|Yelp|Brand Icons|yelp
NewspaperOutline|F1EA|1|Newspaper Outlined|Web Application Icons|newspaper-o
Wifi|F1EB|1|WiFi|Web Application Icons|wifi
Calculator|F1EC|1|Calculator|Web Application Icons|calculator
Paypal|F1ED|1|Paypal|Brand Icons;Payment Icons|paypal
GoogleWallet|F1EE|1|Google Wallet|Brand Icons;Payment Icons|google-wallet
CcVisa|F1F0|1|Visa Credit Card|Brand Icons;Payment Icons|cc-visa
CcMastercard|F1F1|1|MasterCard Credit Card|Brand Icons;Payment Icons|cc-mastercard
CcDiscover|F1F2|1|Discover Credit Card|Brand Icons;Payment Icons|cc-discover
CcAmex|F1F3|1|American Express Credit Card|Payment Icons;Brand Icons|cc-amex
CcPaypal|F1F4|1|Paypal Credit Card|Brand Icons;Payment Icons|cc-paypal
CcStripe|F1F5|1|Stripe Credit Card|Brand Icons;Payment Icons|cc-stripe
BellSlash|F1F6|1|Bell Slash|Web Application Icons|bell-slash
BellSlashOutline|F1F7|1|Bell Slash Outlined|Web Application Icons|bell-slash-o
Trash|F1F8|1|Trash|Web Application Icons|trash
Copyright|F1F9|1|Copyright|Web Application Icons|copyright
At|F1FA|1|At|Web Application Icons|at
Eyedropper|F1FB|1|Eyedropper|Web Application Icons|eyedropper
PaintBrush|F1FC|1|Paint Brush|Web Application Icons|paint-brush
BirthdayCake|F1FD|1|Birthday Cake|Web Application Icons|birthday-cake
AreaChart|F1FE|1|Area Chart|Web Application Icons;Chart Icons|area-chart
PieChart|F200|1|Pie Chart|Web Application Icons;Chart Icons|pie-chart
LineChart|F201|1|Line Chart|Web Application Icons;Chart Icons|line-chart
Lastfm|F202|1|last.fm|Brand Icons|lastfm
LastfmSquare|F203|1|last.fm Square|Brand Icons|lastfm-square
ToggleOff|F204|1|Toggle Off|Web Application Icons|toggle-off
ToggleOn|F205|1|Toggle On|Web Application Icons|toggle-on
Bicycle|F206|1|Bicycle|Transportation Icons;Web Application Icons|bicycle
Bus|F207|1|Bus|Web Application Icons;Transportation Icons|bus
Ioxhost|F208|1|ioxhost|Brand Icons|ioxhost
Angellist|F209|1|AngelList|Brand Icons|angellist
Cc|F20A|1|Closed Captions|Accessibility Icons;Web Application Icons|cc
Ils|F20B|3|Shekel (ILS)|Currency Icons|ils
Meanpath|F20C|1|meanpath|Brand Icons|meanpath
Buysellads|F20D|1|BuySellAds|Brand Icons|buysellads
Connectdevelop|F20E|1|Connect Develop|Brand Icons|connectdevelop
Dashcube|F210|1|DashCube|Brand Icons|dashcube
Forumbee|F211|1|Forumbee|Brand Icons|forumbee
Leanpub|F212|1|Leanpub|Brand Icons|leanpub
Sellsy|F213|1|Sellsy|Brand Icons|sellsy
Shirtsinbulk|F214|1|Shirts in Bulk|Brand Icons|shirtsinbulk
Simplybuilt|F215|1|SimplyBuilt|Brand Icons|simplybuilt
Skyatlas|F216|1|skyatlas|Brand Icons|skyatlas
CartPlus|F217|1|Add to Shopping Cart|Web Application Icons|cart-plus
CartArrowDown|F218|1|Shopping Cart Arrow Down|Web Application Icons|cart-arrow-down
Diamond|F219|1|Diamond|Web Application Icons|diamond
Ship|F21A|1|Ship|Transportation Icons;Web Application Icons|ship
UserSecret|F21B|1|User Secret|Web Application Icons|user-secret
Motorcycle|F21C|1|Motorcycle|Web Application Icons;Transportation Icons|motorcycle
StreetView|F21D|1|Street View|Web Application Icons|street-view
Heartbeat|F21E|1|Heartbeat|Web Application Icons;Medical Icons|heartbeat
Venus|F221|1|Venus|Gender Icons|venus
Mars|F222|1|Mars|Gender Icons|mars
Mercury|F223|1|Mercury|Gender Icons|mercury
Transgender|F224|2|Transgender|Gender Icons|transgender
TransgenderAlt|F225|1|Transgender Alt|Gender Icons|transgender-alt
VenusDouble|F226|1|Venus Double|Gender Icons|venus-double
MarsDouble|F227|1|Mars Double|Gender Icons|mars-double
VenusMars|F228|1|Venus Mars|Gender Icons|venus-mars
MarsStroke|F229|1|Mars Stroke|Gender Icons|mars-stroke
MarsStrokeV|F22A|1|Mars Stroke Vertical|Gender Icons|mars-stroke-v
MarsStrokeH|F22B|1|Mars Stroke Horizontal|Gender Icons|mars-stroke-h
Neuter|F22C|1|Neuter|Gender Icons|neuter
Genderless|F22D|1|Genderless|Gender Icons|genderless
FacebookOfficial|F230|1|Facebook Official|Brand Icons|facebook-official
PinterestP|F231|1|Pinterest P|Brand Icons|pinterest-p
Whatsapp|F232|1|What's App|Brand Icons|whatsapp
Server|F233|1|Server|Web Application Icons|server
UserPlus|F234|1|Add User|Web Application Icons|user-plus
UserTimes|F235|1|Remove User|Web Application Icons|user-times
Bed|F236|2|Bed|Web Application Icons|bed
Viacoin|F237|1|Viacoin|Brand Icons|viacoin
Train|F238|1|Train|Transportation Icons|train
Subway|F239|1|Subway|Transportation Icons|subway
Medium|F23A|1|Medium|Brand Icons|medium
YCombinator|F23B|2|Y Combinator|Brand Icons|y-combinator
OptinMonster|F23C|1|Optin Monster|Brand Icons|optin-monster
Opencart|F23D|1|OpenCart|Brand Icons|opencart
Expeditedssl|F23E|1|ExpeditedSSL|Brand Icons|expeditedssl
BatteryFull|F240|3|Battery Full|Web Application Icons|battery-full|Battery4
BatteryThreeQuarters|F241|2|Battery 3/4 Full|Web Application Icons|battery-three-quarters|Battery3
BatteryHalf|F242|2|Battery 1/2 Full|Web Application Icons|battery-half|Battery2
BatteryQuarter|F243|2|Battery 1/4 Full|Web Application Icons|battery-quarter
BatteryEmpty|F244|2|Battery Empty|Web Application Icons|battery-empty
MousePointer|F245|1|Mouse Pointer|Web Application Icons|mouse-pointer
ICursor|F246|1|I Beam Cursor|Web Application Icons|i-cursor
ObjectGroup|F247|1|Object Group|Web Application Icons|object-group
ObjectUngroup|F248|1|Object Ungroup|Web Application Icons|object-ungroup
StickyNote|F249|1|Sticky Note|Web Application Icons|sticky-note
StickyNoteOutline|F24A|1|Sticky Note Outlined|Web Application Icons|sticky-note-o
CcJcb|F24B|1|JCB Credit Card|Brand Icons;Payment Icons|cc-jcb
CcDinersClub|F24C|1|Diner's Club Credit Card|Brand Icons;Payment Icons|cc-diners-club
Clone|F24D|1|Clone|Web Application Icons|clone
BalanceScale|F24E|1|Balance Scale|Web Application Icons|balance-scale
HourglassOutline|F250|1|Hourglass Outlined|Web Application Icons|hourglass-o
HourglassStart|F251|2|Hourglass Start|Web Application Icons|hourglass-start
HourglassHalf|F252|2|Hourglass Half|Web Application Icons|hourglass-half
HourglassEnd|F253|2|Hourglass End|Web Application Icons|hourglass-end
Hourglass|F254|1|Hourglass|Web Application Icons|hourglass
HandRockOutline|F255|2|Rock (Hand)|Web Application Icons;Hand Icons|hand-rock-o
HandPaperOutline|F256|2|Paper (Hand)|Hand Icons;Web Application Icons|hand-paper-o
HandScissorsOutline|F257|1|Scissors (Hand)|Web Application Icons;Hand Icons|hand-scissors-o
HandLizardOutline|F258|1|Lizard (Hand)|Hand Icons;Web Application Icons|hand-lizard-o
HandSpockOutline|F259|1|Spock (Hand)|Hand Icons;Web Application Icons|hand-spock-o
HandPointerOutline|F25A|1|Hand Pointer|Web Application Icons;Hand Icons|hand-pointer-o
HandPeaceOutline|F25B|1|Hand Peace|Hand Icons;Web Application Icons|hand-peace-o
Trademark|F25C|1|Trademark|Web Application Icons|trademark
Registered|F25D|1|Registered Trademark|Web Application Icons|registered
CreativeCommons|F25E|1|Creative Commons|Web Application Icons|creative-commons
Gg|F260|1|GG Currency|Currency Icons;Brand Icons|gg
GgCircle|F261|1|GG Currency Circle|Brand Icons;Currency Icons|gg-circle
Tripadvisor|F262|1|TripAdvisor|Brand Icons|tripadvisor
Odnoklassniki|F263|1|Odnoklassniki|Brand Icons|odnoklassniki
OdnoklassnikiSquare|F264|1|Odnoklassniki Square|Brand Icons|odnoklassniki-square
GetPocket|F265|1|Get Pocket|Brand Icons|get-pocket
WikipediaW|F266|1|Wikipedia W|Brand Icons|wikipedia-w
Safari|F267|1|Safari|Brand Icons|safari
Chrome|F268|1|Chrome|Brand Icons|chrome
Firefox|F269|1|Firefox|Brand Icons|firefox
Opera|F26A|1|Opera|Brand Icons|opera
InternetExplorer|F26B|1|Internet-explorer|Brand Icons|internet-explorer
Television|F26C|2|Television|Web Application Icons|television
Contao|F26D|1|Contao|Brand Icons|contao
_500Px|F26E|1|500px|Brand Icons|500px
Amazon|F270|1|Amazon|Brand Icons|amazon
CalendarPlusOutline|F271|1|Calendar Plus Outlined|Web Application Icons|calendar-plus-o
CalendarMinusOutline|F272|1|Calendar Minus Outlined|Web Application Icons|calendar-minus-o
CalendarTimesOutline|F273|1|Calendar Times Outlined|Web Application Icons|calendar-times-o
CalendarCheckOutline|F274|1|Calendar Check Outlined|Web Application Icons|calendar-check-o
Industry|F275|1|Industry|Web Application Icons|industry
MapPin|F276|1|Map Pin|Web Application Icons|map-pin
MapSigns|F277|1|Map Signs|Web Application Icons|map-signs
MapOutline|F278|1|Map Outlined|Web Application Icons|map-o
Map|F279|1|Map|Web Application Icons|map
Commenting|F27A|1|Commenting|Web Application Icons|commenting
CommentingOutline|F27B|1|Commenting Outlined|Web Application Icons|commenting-o
Houzz|F27C|1|Houzz|Brand Icons|houzz
Vimeo|F27D|1|Vimeo|Brand Icons|vimeo
BlackTie|F27E|1|Font Awesome Black Tie|Brand Icons|black-tie
Fonticons|F280|1|Fonticons|Brand Icons|fonticons
RedditAlien|F281|1|reddit Alien|Brand Icons|reddit-alien
Edge|F282|1|Edge Browser|Brand Icons|edge
CreditCardAlt|F283|1|Credit Card|Payment Icons;Web Application Icons|credit-card-alt
Codiepie|F284|1|Codie Pie|Brand Icons|codiepie
Modx|F285|1|MODX|Brand Icons|modx
FortAwesome|F286|1|Fort Awesome|Brand Icons|fort-awesome
Usb|F287|1|USB|Brand Icons|usb
ProductHunt|F288|1|Product Hunt|Brand Icons|product-hunt
Mixcloud|F289|1|Mixcloud|Brand Icons|mixcloud
Scribd|F28A|1|Scribd|Brand Icons|scribd
PauseCircle|F28B|1|Pause Circle|Video Player Icons|pause-circle
PauseCircleOutline|F28C|1|Pause Circle Outlined|Video Player Icons|pause-circle-o
StopCircle|F28D|1|Stop Circle|Video Player Icons|stop-circle
StopCircleOutline|F28E|1|Stop Circle Outlined|Video Player Icons|stop-circle-o
ShoppingBag|F290|1|Shopping Bag|Web Application Icons|shopping-bag
ShoppingBasket|F291|1|Shopping Basket|Web Application Icons|shopping-basket
Hashtag|F292|1|Hashtag|Web Application Icons|hashtag
Bluetooth|F293|1|Bluetooth|Brand Icons;Web Application Icons|bluetooth
BluetoothB|F294|1|Bluetooth|Brand Icons;Web Application Icons|bluetooth-b
Percent|F295|1|Percent|Web Application Icons|percent
Gitlab|F296|1|GitLab|Brand Icons|gitlab
Wpbeginner|F297|1|WPBeginner|Brand Icons|wpbeginner
Wpforms|F298|1|WPForms|Brand Icons|wpforms
Envira|F299|1|Envira Gallery|Brand Icons|envira
UniversalAccess|F29A|1|Universal Access|Web Application Icons;Accessibility Icons|universal-access
WheelchairAlt|F29B|1|Wheelchair Alt|Medical Icons;Accessibility Icons;Transportation Icons;Web Application Icons|wheelchair-alt
QuestionCircleOutline|F29C|1|Question Circle Outlined|Accessibility Icons;Web Application Icons|question-circle-o
Blind|F29D|1|Blind|Web Application Icons;Accessibility Icons|blind
AudioDescription|F29E|1|Audio Description|Web Application Icons;Accessibility Icons|audio-description
VolumeControlPhone|F2A0|1|Volume Control Phone|Accessibility Icons;Web Application Icons|volume-control-phone
Braille|F2A1|1|Braille|Web Application Icons;Accessibility Icons|braille
AssistiveListeningSystems|F2A2|1|Assistive Listening Systems|Web Application Icons;Accessibility Icons|assistive-listening-systems
AmericanSignLanguageInterpreting|F2A3|2|American Sign Language Interpreting|Web Application Icons;Accessibility Icons|american-sign-language-interpreting
Deaf|F2A4|3|Deaf|Accessibility Icons;Web Application Icons|deaf|HardOfHearing
Glide|F2A5|1|Glide|Brand Icons|glide
GlideG|F2A6|1|Glide G|Brand Icons|glide-g
SignLanguage|F2A7|2|Sign Language|Web Application Icons;Accessibility Icons|sign-language|Signing
LowVision|F2A8|1|Low Vision|Accessibility Icons;Web Application Icons|low-vision
Viadeo|F2A9|1|Viadeo|Brand Icons|viadeo
ViadeoSquare|F2AA|1|Viadeo Square|Brand Icons|viadeo-square
Snapchat|F2AB|1|Snapchat|Brand Icons|snapchat
SnapchatGhost|F2AC|1|Snapchat Ghost|Brand Icons|snapchat-ghost
SnapchatSquare|F2AD|1|Snapchat Square|Brand Icons|snapchat-square
PiedPiper|F2AE|1|Pied Piper Logo|Brand Icons|pied-piper
FirstOrder|F2B0|1|First Order|Brand Icons|first-order
Yoast|F2B1|1|Yoast|Brand Icons|yoast
Themeisle|F2B2|1|ThemeIsle|Brand Icons|themeisle
GooglePlusOfficial|F2B3|2|Google Plus Official|Brand Icons|google-plus-official
FontAwesome|F2B4|2|Font Awesome|Brand Icons|font-awesome
HandshakeOutline|F2B5|1|Handshake Outlined|Web Application Icons|handshake-o
EnvelopeOpen|F2B6|1|Envelope Open|Web Application Icons|envelope-open
EnvelopeOutlinepenOutline|F2B7|1|Envelope Open Outlined|Web Application Icons|envelope-open-o
Linode|F2B8|1|Linode|Brand Icons|linode
AddressBook|F2B9|1|Address Book|Web Application Icons|address-book
AddressBookOutline|F2BA|1|Address Book Outlined|Web Application Icons|address-book-o
AddressCard|F2BB|2|Address Card|Web Application Icons|address-card|Vcard
AddressCardOutline|F2BC|2|Address Card Outlined|Web Application Icons|address-card-o
UserCircle|F2BD|1|User Circle|Web Application Icons|user-circle
UserCircleOutline|F2BE|1|User Circle Outlined|Web Application Icons|user-circle-o
UserOutline|F2C0|1|User Outlined|Web Application Icons|user-o
IdBadge|F2C1|1|Identification Badge|Web Application Icons|id-badge
IdCard|F2C2|2|Identification Card|Web Application Icons|id-card
IdCardOutline|F2C3|2|Identification Card Outlined|Web Application Icons|id-card-o
Quora|F2C4|1|Quora|Brand Icons|quora
FreeCodeCamp|F2C5|1|Free Code Camp|Brand Icons|free-code-camp
Telegram|F2C6|1|Telegram|Brand Icons|telegram
ThermometerFull|F2C7|3|Thermometer Full|Web Application Icons|thermometer-full
ThermometerThreeQuarters|F2C8|2|Thermometer 3/4 Full|Web Application Icons|thermometer-three-quarters|Thermometer3
ThermometerHalf|F2C9|2|Thermometer 1/2 Full|Web Application Icons|thermometer-half|Thermometer2
ThermometerQuarter|F2CA|2|Thermometer 1/4 Full|Web Application Icons|thermometer-quarter
ThermometerEmpty|F2CB|2|Thermometer Empty|Web Application Icons|thermometer-empty
Shower|F2CC|1|Shower|Web Application Icons|shower
Bath|F2CD|3|Bath|Web Application Icons|bath
Podcast|F2CE|1|Podcast|Web Application Icons|podcast
WindowMaximize|F2D0|1|Window Maximize|Web Application Icons|window-maximize
WindowMinimize|F2D1|1|Window Minimize|Web Application Icons|window-minimize
WindowRestore|F2D2|1|Window Restore|Web Application Icons|window-restore
WindowClose|F2D3|2|Window Close|Web Application Icons|window-close
WindowCloseOutline|F2D4|2|Window Close Outline|Web Application Icons|window-close-o
Bandcamp|F2D5|1|Bandcamp|Brand Icons|bandcamp
Grav|F2D6|1|Grav|Brand Icons|grav
Etsy|F2D7|1|Etsy|Brand Icons|etsy
Imdb|F2D8|1|IMDB|Brand Icons|imdb
Ravelry|F2D9|1|Ravelry|Brand Icons|ravelry
Eercast|F2DA|1|Eercast|Brand Icons|eercast
Microchip|F2DB|1|Microchip|Web Application Icons|microchip
SnowflakeOutline|F2DC|1|Snowflake Outlined|Web Application Icons|snowflake-o
Superpowers|F2DD|1|Superpowers|Brand Icons|superpowers
Wpexplorer|F2DE|1|WPExplorer|Brand Icons|wpexplorer
Meetup|F2E0|1|Meetup|Brand Icons|meetup";
 
    /// <summary>
    /// Stays null until Aufbauen finishes without error. It then holds the symbols from rows whose
    /// seventh field is missing or empty. It is assigned only after that list is fully built, so a
    /// non-null value always points to a finished list.
    /// </summary>
    private static IReadOnlyList<FontAwesomeSymbol>? _alle;
    /// <summary>
    /// Counterpart of _alle for rows that have a non-empty seventh field. Aufbauen sets it just
    /// before _alle, so one call fills both fields, and whichever property is read first also
    /// prepares the other.
    /// </summary>
    private static IReadOnlyList<FontAwesomeSymbol>? _verschluckt;
 
    /// <summary>
    /// Alle Symbole aus Zeilen ohne weiteren Alias, beim ersten Zugriff aus der Tabelle aufgebaut.
    /// </summary>
    public static IReadOnlyList<FontAwesomeSymbol> Alle
    {
        // The getter does the lazy build. Reading Alle for the first time parses the whole table,
        // so that first read costs much more than later ones.
        get
        {
            // If Aufbauen throws, for example on a malformed hex or count field, _alle stays null.
            // The next read then tries the whole build again instead of returning a partial list.
            if (_alle is null) Aufbauen();
            // The null-forgiving operator only silences the nullable warning. Aufbauen sets _alle
            // on every path that returns normally, so a return reached from here always carries
            // the built list.
            return _alle!;
        }
    }
 
    /// <summary>
    /// Die Symbole aus Zeilen, die einen weiteren Alias tragen; diese Fassung kann sie nicht darstellen.
    /// </summary>
    public static IReadOnlyList<FontAwesomeSymbol> VonTd8Verschluckt
    {
        // Reading this property first builds both lists, not just this one. A later read of Alle
        // then finds its field already set and does not parse the table again.
        get
        {
            // Checks its own field, not _alle. Aufbauen assigns both fields together at its end,
            // so either check alone decides correctly whether the build has already run.
            if (_verschluckt is null) Aufbauen();
            // Holds every entry from rows with a seventh field, expanded by count and categories
            // just like Alle. It is a separate list, so the same codepoint never appears in both
            // lists.
            return _verschluckt!;
        }
    }
 
    /// <summary>
    /// Works in two passes. First it parses every text row into a tuple, then it sorts the tuples
    /// and expands them into FontAwesomeSymbol objects. It writes the shared fields only at the
    /// very end. Any exception in between leaves both fields null, and no half-built list is ever
    /// published.
    /// </summary>
    private static void Aufbauen()
    {
        // Einmalig den Tabellentext in Felder zerlegen.
        string[] alleZeilen = Tabelle.Split('\n');
        // The tuple element names do not follow the column order described for the table.
        // Anzeigename receives the first field, Rubrik the fourth, Aliase the split fifth field
        // (the category entries such as "Web Application Icons"), Schluesselwoerter the sixth and
        // Suchtermin the seventh. The capacity is only a starting size, taken from the number of
        // split pieces, blank ones included.
        var felder = new List<(string Anzeigename, char Codepunkt, string Rubrik, string[] Aliase, string Schluesselwoerter, int IndexZahl, string? Suchtermin)>(alleZeilen.Length);
        // Each piece between two '\n' characters is treated as one row. The verbatim string keeps
        // whatever line endings the source file was saved with, which is why the next step strips
        // carriage returns.
        foreach (string rohZeile in alleZeilen)
        {
            // With CRLF line endings, Split('\n') leaves a trailing '\r' on every row. Without
            // this trim, the last field of each row would end in '\r'. A seventh field such as
            // "Dedent" would become "Dedent\r", and a row without a seventh field would carry
            // "glass\r" as its sixth.
            string zeile = rohZeile.Trim('\r');
            // Skips rows that are empty after trimming, such as a piece consisting only of "\r" or
            // an empty trailing piece. Such rows would otherwise fail the hex parse of field two.
            if (zeile.Length == 0) continue;
            // Splits on every pipe with no trimming, so spaces around a pipe would stay inside the
            // field values. A row needs at least six fields, because field six is read without
            // checking the length, and a shorter row throws IndexOutOfRangeException.
            var teile = zeile.Split('|');
            // The first field, for example "EnvelopeOutline". Under the name anzeigename it is
            // also the sort key and the first constructor argument for each symbol built from this
            // row.
            string anzeigename = teile[0];
            // Convert.ToInt32 with base 16 reads the hex digits in either case, so "F00A" gives
            // 61450, and the cast turns that into the char U+F00A. A field that is not valid hex
            // throws FormatException and aborts the whole build. Every row in the table uses four
            // hex digits, so the value fits in one UTF-16 code unit.
            char codepunkt = (char)Convert.ToInt32(teile[1], 16);
            // The third field is the repeat count, parsed with the invariant culture so the result
            // does not depend on the user's regional settings. "3" on the Times row makes its one
            // category entry appear three times. Zero or a negative number means the row adds
            // nothing, because the repeat loop never runs.
            int indexZahl = int.Parse(teile[2], CultureInfo.InvariantCulture);
            // The fourth field, the human-readable text, for example "Star Outlined" on the
            // StarOutline row. Each symbol from the row receives it unchanged as the third
            // constructor argument.
            string rubrik = teile[3];
            // Splits the fifth field on semicolons. "Medical Icons;Web Application Icons" on the
            // Heart row gives two entries, and so two symbols per repeat. An empty field gives an
            // empty array, so the row produces no symbols at all, whatever its count.
            string[] aliase = teile[4].Length == 0 ? Array.Empty<string>() : teile[4].Split(';');
            // The sixth field, for example "envelope-o". An empty field becomes null rather than
            // an empty string, so every symbol from such a row receives null for this argument.
            string schluesselwoerter = teile[5].Length == 0 ? null : teile[5];
            // The seventh field is optional. The length check avoids reading past the end of a
            // six-field row, and an empty seventh field counts as absent. Only a non-null value
            // here sends the row to the second list. The Outdent row ("Dedent") and the Facebook
            // row ("FacebookF") go there, while Indent and Twitter stay in Alle. Any fields after
            // the seventh are ignored.
            string? suchtermin = teile.Length > 6 && teile[6].Length > 0 ? teile[6] : null;
            // Stores the parsed values in the tuple's order, which differs from the constructor's
            // argument order used later. Any change to either must keep the element names matched
            // correctly at both places.
            felder.Add((anzeigename, codepunkt, rubrik, aliase, schluesselwoerter, indexZahl, suchtermin));
        }
        // The capacity is only a starting size; the list grows as needed. The real number of
        // entries is the sum, over rows without a seventh field, of count times category entries.
        var alle = new List<FontAwesomeSymbol>(900);
        // Same as for the first list: the capacity does not limit how many rows with a seventh
        // field can be collected.
        var verschluckt = new List<FontAwesomeSymbol>(100);
        // Nach dem ersten Feld sortiert; Zeilen mit weiterem Alias kommen in die zweite Liste. Jede Zeile wird so oft
        // aufgenommen, wie ihre Anzahl angibt, und dabei je Eintrag des Rubrikenfeldes einmal.
        foreach (var f in felder.OrderBy(e => e.Anzeigename, StringComparer.InvariantCultureIgnoreCase))
        {
            // Routes the whole row, with all its repeats and categories, to a single list. The
            // sort is case-insensitive under the invariant culture, so "Th", "ThLarge" and
            // "ThList" come out in that order. OrderBy is stable, so rows with equal keys keep
            // their table order. Both lists come out sorted because each is filled in that sorted
            // order.
            var ziel = f.Suchtermin is null ? alle : verschluckt;
            // The outer loop repeats the whole set of category entries. For the Cog row (count 2,
            // "Spinner Icons;Web Application Icons") the order is Spinner, Web, Spinner, Web,
            // giving four entries. Heart (count 1, two categories) gives two entries, and Times
            // (count 3, one category) gives three.
            for (int i = 0; i < f.IndexZahl; i++)
            {
                // One symbol per category entry, so a row listed under several categories shows up
                // once in each of them. A row with an empty category field adds nothing here.
                foreach (var anzeige in f.Aliase)
                {
                    // Passes the first field, the codepoint, the fourth field, one category entry
                    // and the sixth field, in that order. The count and the seventh field are not
                    // passed on. They only decide how many times the row appears and which list it
                    // goes into.
                    ziel.Add(new FontAwesomeSymbol(f.Anzeigename, f.Codepunkt, f.Rubrik, anzeige, f.Schluesselwoerter));
                }
            }
        }
        // Both lists are complete before either field is set. A reader that sees a non-null field
        // never gets a list that is still being filled by this call.
        _verschluckt = verschluckt;
        // Set last. Code that tests only _alle, such as Alle and through it Rubriken, therefore
        // finds _verschluckt already assigned whenever _alle is non-null in the same thread.
        _alle = alle;
    }
 
    /// <summary>
    /// Alle Rubriken der Symbole, vorne ein leerer Eintrag, danach ordinal sortiert.
    /// </summary>
    public static List<string> Rubriken()
    {
        // Adds the empty entry before the sort, so it stays at index zero whatever the sort order
        // of the other values. Each call builds a new list, so callers can change the result
        // without affecting the catalog.
        var punkt = new List<string> { string.Empty };
        // Reading Alle triggers the table build if it has not happened yet. Only symbols in Alle
        // contribute, so a category found only on rows with a seventh field does not appear.
        // Distinct uses ordinary case-sensitive string equality, and it removes the repeats caused
        // by counts and shared categories. It only runs over the appended values, so the leading
        // empty entry is not merged with them. The ordinal sort compares UTF-16 code units, so
        // uppercase letters sort before lowercase ones.
        punkt.AddRange(Alle.Select(i => i.Category).Distinct().OrderBy(c => c, StringComparer.Ordinal));
        return punkt;
    }
}
