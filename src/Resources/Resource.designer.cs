// Hand-kept R class, as classic Xamarin.Android projects kept it (no aapt step here).
namespace DeliveryMobile
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int anim_form_left_out = 0x7f010001;
            public const int left_to_right = 0x7f010002;
            public const int logo_in_center = 0x7f010003;
            public const int logo_top_down = 0x7f010004;
            public const int right_to_left = 0x7f010005;
            public const int slide_down_out = 0x7f010006;
            public const int slidein_down = 0x7f010007;
            public const int zoom_exit = 0x7f010008;
            public const int anim_product_list_close = 2130771987;
        }

        public partial class Color
        {
            public const int shadow = 0x7f020001;
        }

        public partial class Dimension
        {
            public const int ActionImageHeight = 0x7f030001;
            public const int ActionImageWidth = 0x7f030002;
            public const int image_large = 0x7f030003;
            public const int image_largest = 0x7f030004;
        }

        public partial class Drawable
        {
            public const int check_button_on = 0x7f040007;
            public const int check_button_off = 0x7f040008;
            public const int action_noimage = 0x7f040001;
            public const int btngreennoback = 0x7f040002;
            public const int ic_stat_ = 0x7f040003;
            public const int icon = 0x7f040004;
            public const int logo = 0x7f040005;
            public const int no_photo = 0x7f040006;
        }

        public partial class Id
        {
            public const int lblTerminalCaption = 0x7f050066;
            public const int lblTerminalName = 0x7f050067;
            public const int lblTerminalDetail = 0x7f050068;
            public const int lblDateTimeCaption = 0x7f050069;
            public const int lblPersonCaption = 0x7f05006a;
            public const int lblPerson = 0x7f05006b;
            public const int lblTableCaption = 0x7f05006c;
            public const int lblCommentCaption = 0x7f05006d;
            public const int btnDate = 0x7f05006e;
            public const int btnTime = 0x7f05006f;
            public const int btnMinus = 0x7f050070;
            public const int btnPlus = 0x7f050071;
            public const int btnBook = 0x7f050072;
            public const int btnTerminal = 0x7f050073;
            public const int eTable = 0x7f050074;
            public const int eComment = 0x7f050075;
            public const int imgTerminalSelect = 0x7f050076;
            public const int Layout = 0x7f050001;
            public const int btnBack = 0x7f050002;
            public const int btnBirthdayChange = 0x7f050003;
            public const int btnCancel = 0x7f050004;
            public const int btnClear = 0x7f050005;
            public const int btnClose = 0x7f050006;
            public const int btnEdit = 0x7f050007;
            public const int btnFilter = 0x7f050008;
            public const int btnNew = 0x7f050009;
            public const int btnNews = 0x7f05000a;
            public const int btnNotification = 0x7f05000b;
            public const int btnOk = 0x7f05000c;
            public const int btnOrder = 0x7f05000d;
            public const int btnPermission = 0x7f05000e;
            public const int btnPrice = 0x7f05000f;
            public const int btnRemove = 0x7f050010;
            public const int btnSave = 0x7f050011;
            public const int chkPush = 0x7f050012;
            public const int eBirthday = 0x7f050013;
            public const int eCardNumber = 0x7f050014;
            public const int eEmail = 0x7f050015;
            public const int eName = 0x7f050016;
            public const int ePhone = 0x7f050017;
            public const int eReferrerCode = 0x7f050018;
            public const int eSex = 0x7f050019;
            public const int imgFeedback = 0x7f05001a;
            public const int imgPhoto = 0x7f05001b;
            public const int imgPicture = 0x7f05001c;
            public const int imgSticker = 0x7f05001d;
            public const int layoutClear = 0x7f05001e;
            public const int layoutLicense = 0x7f05001f;
            public const int layoutRemove = 0x7f050020;
            public const int lblBirthday = 0x7f050021;
            public const int lblCardNumber = 0x7f050022;
            public const int lblCardNumberDescription = 0x7f050023;
            public const int lblCategory = 0x7f050024;
            public const int lblComment = 0x7f050025;
            public const int lblDate = 0x7f050026;
            public const int lblDescription = 0x7f050027;
            public const int lblEmail = 0x7f050028;
            public const int lblEmptyList = 0x7f050029;
            public const int lblFooterBelki = 0x7f05002a;
            public const int lblFooterBelkiTitle = 0x7f05002b;
            public const int lblFooterJiry = 0x7f05002c;
            public const int lblFooterJiryTitle = 0x7f05002d;
            public const int lblFooterKkal = 0x7f05002e;
            public const int lblFooterKkalTitle = 0x7f05002f;
            public const int lblFooterTitle = 0x7f050030;
            public const int lblFooterUglevody = 0x7f050031;
            public const int lblFooterUglevodyTitle = 0x7f050032;
            public const int lblLicense = 0x7f050033;
            public const int lblMain = 0x7f050034;
            public const int lblMessage = 0x7f050035;
            public const int lblName = 0x7f050036;
            public const int lblOrderTypeTag = 0x7f050037;
            public const int lblPermission = 0x7f050038;
            public const int lblPhone = 0x7f050039;
            public const int lblPorch = 0x7f05003a;
            public const int lblPush = 0x7f05003b;
            public const int lblReferrerCode = 0x7f05003c;
            public const int lblSelector = 0x7f05003d;
            public const int lblSex = 0x7f05003e;
            public const int lblText = 0x7f05003f;
            public const int lblTitle = 0x7f050040;
            public const int lblUnavailable = 0x7f050041;
            public const int lblVersion = 0x7f050042;
            public const int lblWeight = 0x7f050043;
            public const int lblWelcome = 0x7f050044;
            public const int line = 0x7f050045;
            public const int lvMessage = 0x7f050046;
            public const int lvProduct = 0x7f050047;
            public const int pbBusy = 0x7f050048;
            public const int pbPreloader = 0x7f050049;
            public const int pbRefresh = 0x7f05004a;
            public const int popup_orderdate_dialog_button_cancel = 0x7f05004b;
            public const int popup_orderdate_dialog_button_clear = 0x7f05004c;
            public const int popup_orderdate_dialog_button_ok = 0x7f05004d;
            public const int popup_orderdate_dialog_datepicker = 0x7f05004e;
            public const int popup_ordertime_dialog_button_cancel = 0x7f05004f;
            public const int popup_ordertime_dialog_button_clear = 0x7f050050;
            public const int popup_ordertime_dialog_button_ok = 0x7f050051;
            public const int popup_ordertime_dialog_timepicker = 0x7f050052;
            public const int rlParent = 0x7f050053;
            public const int separator = 0x7f050054;
            public const int svMain = 0x7f050055;
            public const int svMainContent = 0x7f050056;
            public const int textView = 0x7f050057;
            public const int vBottomPanel = 0x7f050058;
            public const int vBtn = 0x7f050059;
            public const int vBusy = 0x7f05005a;
            public const int vCard = 0x7f05005b;
            public const int vCardFooterByCategory = 0x7f05005c;
            public const int vContent = 0x7f05005d;
            public const int vFilter = 0x7f05005e;
            public const int vPaddingBottom = 0x7f05005f;
            public const int vPermission = 0x7f050060;
            public const int vPopup = 0x7f050061;
            public const int vSticker = 0x7f050062;
            public const int vToast = 0x7f050063;
            public const int viewTopCell = 0x7f050064;
            public const int viewWhiteCell = 0x7f050065;
            public const int btnAction = 0x7f051001;
            public const int btnBasket = 0x7f051002;
            public const int btnGift = 0x7f051003;
            public const int btnMessage = 0x7f051004;
            public const int btnProfile = 0x7f051005;
            public const int lblNumber = 0x7f051006;
            public const int lblPrice = 0x7f051007;
            public const int lblStatus = 0x7f051008;
            public const int lblSum = 0x7f051009;
            public const int lvPicker = 0x7f052001;
        }

        public partial class Layout
        {
            public const int FormBookTable = 0x7f060010;
            public const int ActionCell = 0x7f060001;
            public const int FormProfile = 0x7f060002;
            public const int PopupMenuListDialog = 0x7f060003;
            public const int PopupOrderDateDialog = 0x7f060004;
            public const int PopupOrderTimeDialog = 0x7f060005;
            public const int StartLayout = 0x7f060006;
            public const int customcatalog = 0x7f060007;
            public const int dialog_popup_menu = 0x7f060008;
            public const int dialog_popup_user_agreement = 0x7f060009;
            public const int lMessage = 0x7f06000a;
            public const int list_cell_action = 0x7f06000b;
            public const int list_cell_address = 0x7f06000c;
            public const int list_cell_group = 0x7f06000d;
            public const int news = 0x7f06000e;
            public const int productlist = 0x7f06000f;
            public const int GroupListActivityGroup = 0x7f061001;
            public const int HistoryForm = 0x7f061002;
            public const int MenuActivityGroup = 0x7f061003;
            public const int MenuPhone = 0x7f061004;
            public const int ProductPageForm = 0x7f061005;
            public const int ReviewForm = 0x7f061006;
            public const int TabHostForm = 0x7f061007;
            public const int TerminalListForm = 0x7f061008;
            public const int PopupPickerViewDialog = 0x7f062001;
            public const int PopupSimpleDialog = 0x7f062002;
            public const int list_cell_message = 0x7f062003;
        }

        public partial class String
        {
            public const int applicationName = 0x7f070001;
        }

        public partial class Style
        {
            public const int Theme_ModalProductDialog = 0x7f080001;
        }
    }
}
