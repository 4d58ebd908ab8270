/*
 * Central color palette for the Android UI. Each public static readonly field holds one
 * Android.Graphics.Color built by passing a hex string to Util.ColorFromHex, and other code reads
 * these fields rather than parsing colors itself. The fields fall into loose groups by screen
 * element: tab bar, captions, basket badges, lists, buttons, links, forms, order and terminal
 * status, and toasts. Many groups have a BG and BG2 pair plus text, stroke, select and disable
 * variants. All initializers run once, in textual order, the first time any AppColor member is
 * touched. None reads another field, so reordering them changes nothing.
 */
using Android.Graphics;

namespace DeliveryMobile
{
    /// <summary>
    /// Because the fields are static readonly, none can be reassigned once the type initializer
    /// finishes, so changing a color means editing its literal. If Util.ColorFromHex throws for any
    /// one string, the whole type initializer fails. Every later access to any AppColor field then
    /// raises TypeInitializationException, so one bad literal breaks every color, not just its own.
    /// </summary>
    public static class AppColor
    {
        /// <summary>
        /// Pure white is repeated in many panel, list, form and popup backgrounds. Each field
        /// parses its own literal, so editing this one leaves the others white.
        /// </summary>
        public static readonly Color IconBackground = Util.ColorFromHex("#ffffff"); 

        /// <summary>
        /// This literal has eight hex digits where most entries have six. Under Android's #AARRGGBB
        /// reading the leading 00 is alpha, which would make it fully transparent. The result
        /// depends on how Util.ColorFromHex treats the extra pair.
        /// </summary>
        public static readonly Color TabBarBG = Util.ColorFromHex("#00f5f5f6"); 
        public static readonly Color TabBarItem = Util.ColorFromHex("#000000"); 
        /// <summary>
        /// The accent #fe5a5a recurs in BasketCountBG, DepartmentTagBG, ButtonListCellBG, ButtonBG,
        /// ButtonSwitcherSelectBG, ButtonSwitcherText, WarningText and Discount, and in the BG2
        /// partners of those that have one. Each field parses its own copy, so changing the accent
        /// means editing every one of them.
        /// </summary>
        public static readonly Color TabBarItemSelect = Util.ColorFromHex("#fe5a5a"); 

        /// <summary>
        /// The start screen's status bar and background are both white, so the two areas match. Its
        /// text is black.
        /// </summary>
        public static readonly Color StartActivityStatusBarBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color StartActivityBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color StartActivityTextVersion = Util.ColorFromHex("#000000"); 
        public static readonly Color StartActivityText = Util.ColorFromHex("#000000"); 

        public static readonly Color StatusBarBG = Util.ColorFromHex("#e0e0e0"); 

        /// <summary>
        /// Every BG2 field in this class repeats the literal of its BG partner, and the *Select2
        /// back-button fields repeat their *Select partners. Code that paints with both members of
        /// a pair therefore gets a single flat color, and editing only one member makes them
        /// differ.
        /// </summary>
        public static readonly Color CaptionBG = Util.ColorFromHex("#f5f5f6"); 
        public static readonly Color CaptionBG2 = Util.ColorFromHex("#f5f5f6"); 

        /// <summary>
        /// The leading c4 pair sits ahead of the gray d0d0d0. Under #AARRGGBB that is the gray at
        /// 196 of 255 opacity. The same literal serves both back buttons and both of their *2
        /// variants.
        /// </summary>
        public static readonly Color BackButtonSelect = Util.ColorFromHex("#c4d0d0d0"); 
        public static readonly Color BackButtonSelect2 = Util.ColorFromHex("#c4d0d0d0"); 

        public static readonly Color BackButtonRightSelect = Util.ColorFromHex("#c4d0d0d0"); 
        public static readonly Color BackButtonRightSelect2 = Util.ColorFromHex("#c4d0d0d0"); 

        public static readonly Color BackButtonProductBG = Util.ColorFromHex("#f5f5f6"); 
        public static readonly Color BackButtonProductSelect = Util.ColorFromHex("#62f5f5f6"); 
        /// <summary>
        /// All eight digits are zero here. Under #AARRGGBB that is transparent black.
        /// ListViewBottomPanelText, ProductCategoryBG, both ProductTabHeaderSelect fields, the
        /// three MenuCard fields, OrderTypeFormText and OrderTypeFormItemText use the same literal.
        /// </summary>
        public static readonly Color BackButtonProductText = Util.ColorFromHex("#00000000"); 

        public static readonly Color CaptionText = Util.ColorFromHex("#000000"); 

        public static readonly Color BasketCountBG = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color BasketCountBG2 = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color BasketCountText = Util.ColorFromHex("#ffffff"); 

        /// <summary>
        /// The basket price fill, its BG2 partner and its stroke all use #f0c100, so the outline
        /// has the same color as the fill. SearchStroke reuses this value too.
        /// </summary>
        public static readonly Color BasketPriceBG = Util.ColorFromHex("#f0c100"); 
        public static readonly Color BasketPriceBG2 = Util.ColorFromHex("#f0c100"); 
        public static readonly Color BasketPriceText = Util.ColorFromHex("#000000"); 
        public static readonly Color BasketPriceStroke = Util.ColorFromHex("#f0c100"); 

        public static readonly Color DepartmentTagBG = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color DepartmentTagText = Util.ColorFromHex("#ffffff"); 

        public static readonly Color DepartmentPanelBG = Util.ColorFromHex("#ebebec"); 

        public static readonly Color DepartmentItemBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color DepartmentItemText = Util.ColorFromHex("#000000"); 

        public static readonly Color ListViewBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ListViewBG2 = Util.ColorFromHex("#ffffff"); 

        /// <summary>
        /// Under #AARRGGBB, e6 ahead of ffffff means white at 230 of 255 opacity, about 90%. The
        /// list item bottom panel pair below uses the same literal.
        /// </summary>
        public static readonly Color ListViewBottomPanelBG = Util.ColorFromHex("#e6ffffff"); 
        public static readonly Color ListViewBottomPanelBG2 = Util.ColorFromHex("#e6ffffff"); 
        public static readonly Color ListViewBottomPanelText = Util.ColorFromHex("#00000000"); 

        public static readonly Color ListItemBottomPanelBG = Util.ColorFromHex("#e6ffffff"); 
        public static readonly Color ListItemBottomPanelBG2 = Util.ColorFromHex("#e6ffffff"); 

        /// <summary>
        /// The action indicator uses white fill and border when idle and #bc0000 for both when
        /// selected. That is the same dark red used by Count, IsSelfServiceTag and the select
        /// strokes of the buttons.
        /// </summary>
        public static readonly Color ActionViewBG = Util.ColorFromHex("#f5f5f6"); 
        public static readonly Color ActionCellBG = Util.ColorFromHex("#e5e5e5"); 
        public static readonly Color ActionNameText = Util.ColorFromHex("#707070"); 
        public static readonly Color ActionIndicatorBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ActionIndicatorBorder = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ActionIndicatorSelectBG = Util.ColorFromHex("#bc0000"); 
        public static readonly Color ActionIndicatorSelectBorder = Util.ColorFromHex("#bc0000"); 

        public static readonly Color ListItemCaptionText = Util.ColorFromHex("#ffffff"); 
        /// <summary>
        /// Under #AARRGGBB, 7e ahead of 000000 is black at 126 of 255 opacity, about half. It sits
        /// behind the white ListItemCaptionText above.
        /// </summary>
        public static readonly Color ListItemCaptionBG = Util.ColorFromHex("#7e000000"); 

        public static readonly Color ListItemGroupBG = Util.ColorFromHex("#ffffff"); 

        public static readonly Color ListItemBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ListItemBG2 = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ListItemStroke = Util.ColorFromHex("#ffffff"); 

        public static readonly Color ListItemSeparatorBG = Util.ColorFromHex("#e6e6e6"); 

        public static readonly Color ListItemPhotoEmptyBG = Util.ColorFromHex("#fafafa"); 

        public static readonly Color ListItemOrderTimeTagBG = Util.ColorFromHex("#e4e4e4"); 
        public static readonly Color ListItemOrderTimeTagTagText = Util.ColorFromHex("#000000"); 

        public static readonly Color ProductCategoryText = Util.ColorFromHex("#000000"); 
        public static readonly Color ProductCategoryBG = Util.ColorFromHex("#00000000"); 

        public static readonly Color ProductTabHeaderSelectBG = Util.ColorFromHex("#00000000"); 
        public static readonly Color ProductTabHeaderSelectText = Util.ColorFromHex("#00000000"); 

        public static readonly Color ProductText = Util.ColorFromHex("#000000"); 

        public static readonly Color DescriptionText = Util.ColorFromHex("#707070"); 

        /// <summary>
        /// Buttons inside list cells have three states. Normal is a #fe5a5a fill with a #fdcc05
        /// stroke, select is #e34f4f with #bc0000, and disable is a #dddddd fill. The plain Button
        /// group below repeats the normal and select values but uses a different disable fill.
        /// </summary>
        public static readonly Color ButtonListCellBG = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color ButtonListCellBG2 = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color ButtonListCellText = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ButtonListCellStroke = Util.ColorFromHex("#fdcc05"); 

        public static readonly Color Weight = Util.ColorFromHex("#909090"); 

        public static readonly Color Price = Util.ColorFromHex("#000000"); 

        public static readonly Color ListItemSelectBG = Util.ColorFromHex("#e5e5e6"); 
        public static readonly Color ListItemSelectBG2 = Util.ColorFromHex("#e5e5e6"); 

        public static readonly Color ButtonListCellSelectBG = Util.ColorFromHex("#e34f4f"); 
        public static readonly Color ButtonListCellSelectBG2 = Util.ColorFromHex("#e34f4f"); 
        public static readonly Color ButtonListCellSelectText = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ButtonListCellSelectStroke = Util.ColorFromHex("#bc0000"); 

        public static readonly Color ButtonListCellDisableBG = Util.ColorFromHex("#dddddd"); 
        public static readonly Color ButtonListCellDisableBG2 = Util.ColorFromHex("#dddddd"); 

        public static readonly Color Count = Util.ColorFromHex("#bc0000"); 

        /// <summary>
        /// ModifierText, OrderExDescription, Card and Link all use #50ada6, so they appear in one
        /// shared teal.
        /// </summary>
        public static readonly Color ModifierText = Util.ColorFromHex("#50ada6"); 

        public static readonly Color OrderExDescription = Util.ColorFromHex("#50ada6"); 

        public static readonly Color ProductListFooterByCategoryFoodText = Util.ColorFromHex("#434343"); 

        public static readonly Color MenuCardBG = Util.ColorFromHex("#00000000"); 
        public static readonly Color MenuCardBG2 = Util.ColorFromHex("#00000000"); 
        public static readonly Color MenuCardText = Util.ColorFromHex("#00000000"); 

        public static readonly Color MenuWalletBG = Util.ColorFromHex("#00f9b314"); 
        public static readonly Color MenuWalletText = Util.ColorFromHex("#00000001"); 

        public static readonly Color FormText = Util.ColorFromHex("#000000"); 

        public static readonly Color FormBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color FormBG2 = Util.ColorFromHex("#ffffff"); 

        public static readonly Color FormTextListView = Util.ColorFromHex("#000000"); 
        public static readonly Color FormGrayListView = Util.ColorFromHex("#909090"); 

        public static readonly Color ButtonBG = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color ButtonBG2 = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color ButtonStroke = Util.ColorFromHex("#fdcc05"); 
        public static readonly Color ButtonText = Util.ColorFromHex("#ffffff"); 

        public static readonly Color ButtonSelectBG = Util.ColorFromHex("#e34f4f"); 
        public static readonly Color ButtonSelectBG2 = Util.ColorFromHex("#e34f4f"); 
        public static readonly Color ButtonSelectText = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ButtonSelectStroke = Util.ColorFromHex("#bc0000"); 

        /// <summary>
        /// Under #AARRGGBB, the 40 pair ahead of 719349 gives 64 of 255 opacity, about a quarter.
        /// The disabled button fill therefore lets much of what lies behind it show through.
        /// </summary>
        public static readonly Color ButtonDisableBG = Util.ColorFromHex("#40719349"); 
        public static readonly Color ButtonDisableBG2 = Util.ColorFromHex("#40719349"); 
        public static readonly Color ButtonDisableText = Util.ColorFromHex("#ffffff"); 

        /// <summary>
        /// On-title buttons use a #d0d0d0 fill with a #f9b314 stroke normally. When selected they
        /// switch to the #e34f4f fill and #bc0000 stroke pair used by the other buttons.
        /// </summary>
        public static readonly Color ButtonOnTitleBG = Util.ColorFromHex("#d0d0d0"); 
        public static readonly Color ButtonOnTitleBG2 = Util.ColorFromHex("#d0d0d0"); 
        public static readonly Color ButtonOnTitleText = Util.ColorFromHex("#000000"); 
        public static readonly Color ButtonOnTitleStroke = Util.ColorFromHex("#f9b314"); 

        public static readonly Color ButtonOnTitleSelectBG = Util.ColorFromHex("#e34f4f"); 
        public static readonly Color ButtonOnTitleSelectBG2 = Util.ColorFromHex("#e34f4f"); 
        public static readonly Color ButtonOnTitleSelectText = Util.ColorFromHex("#ffffff"); 
        public static readonly Color ButtonOnTitleSelectStroke = Util.ColorFromHex("#bc0000"); 

        /// <summary>
        /// The switcher swaps colors between states. Selected is a #fe5a5a fill with white text,
        /// and unselected is a light #f7f7f7 fill with #fe5a5a text.
        /// </summary>
        public static readonly Color ButtonSwitcherSelectBG = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color ButtonSwitcherSelectText = Util.ColorFromHex("#ffffff"); 

        public static readonly Color ButtonSwitcherBG = Util.ColorFromHex("#f7f7f7"); 
        public static readonly Color ButtonSwitcherStroke = Util.ColorFromHex("#00fdcc05"); 
        public static readonly Color ButtonSwitcherText = Util.ColorFromHex("#fe5a5a"); 

        /// <summary>
        /// A 00 prefix also appears on the floating button, BonusListView, DiscountListView, both
        /// DiscountByPromocode fields and the OrderTypeForm fields other than the text ones. Under
        /// #AARRGGBB that alpha is zero, so these are transparent whatever their remaining six
        /// digits.
        /// </summary>
        public static readonly Color FloatingButtonBG = Util.ColorFromHex("#00bc0000"); 
        public static readonly Color FloatingButtonText = Util.ColorFromHex("#00ffffff"); 

        public static readonly Color WarningText = Util.ColorFromHex("#fe5a5a"); 

        public static readonly Color Bonus = Util.ColorFromHex("#289448"); 
        public static readonly Color BonusListView = Util.ColorFromHex("#00ffffff"); 

        public static readonly Color Discount = Util.ColorFromHex("#fe5a5a"); 
        public static readonly Color DiscountListView = Util.ColorFromHex("#00bc0000"); 

        public static readonly Color DiscountByPromocode = Util.ColorFromHex("#00bc0000"); 
        public static readonly Color DiscountByPromocodeListView = Util.ColorFromHex("#00bc0000"); 

        public static readonly Color Card = Util.ColorFromHex("#50ada6"); 

        public static readonly Color Link = Util.ColorFromHex("#50ada6"); 
        /// <summary>
        /// Under #AARRGGBB, 80 ahead of 0277bd is that blue at 128 of 255 opacity, about half. The
        /// BG variant below repeats the blue with a 00 prefix.
        /// </summary>
        public static readonly Color LinkSelect = Util.ColorFromHex("#800277bd"); 
        public static readonly Color LinkSelectBG = Util.ColorFromHex("#000277bd"); 
        public static readonly Color LinkDisableText = Util.ColorFromHex("#808080"); 

        public static readonly Color PopupBG = Util.ColorFromHex("#ffffff"); 
        public static readonly Color PopupBG2 = Util.ColorFromHex("#ffffff"); 

        public static readonly Color ProductPhotoEmptyBG = Util.ColorFromHex("#fafafa"); 

        public static readonly Color DescriptionOnCardText = Util.ColorFromHex("#000000"); 

        public static readonly Color PhotoFullscreenBG = Util.ColorFromHex("#000000");

        public static readonly Color EditBG = Util.ColorFromHex("#f7f7f9");
        public static readonly Color EditHint = Util.ColorFromHex("#cccccc");
        public static readonly Color EditStroke = Util.ColorFromHex("#f7f7f7");

        public static readonly Color SearchBG = Util.ColorFromHex("#f3f3f4"); 
        public static readonly Color SearchBG2 = Util.ColorFromHex("#f3f3f4"); 
        public static readonly Color SearchText = Util.ColorFromHex("#000000"); 
        /// <summary>
        /// The search hint is black behind an 80 pair, which under #AARRGGBB is half opacity (128
        /// of 255).
        /// </summary>
        public static readonly Color SearchHint = Util.ColorFromHex("#80000000"); 
        public static readonly Color SearchStroke = Util.ColorFromHex("#f0c100"); 

        public static readonly Color FieldCaptionBG = Util.ColorFromHex("#00f5f5f6"); 
        public static readonly Color FieldCaptionText = Util.ColorFromHex("#a1a1a1");

        /// <summary>
        /// Each of the six order statuses has its own distinct color, so no two statuses share a
        /// value.
        /// </summary>
        public static readonly Color OrderStatusNotSent = Util.ColorFromHex("#f44336");
        public static readonly Color OrderStatusNew = Util.ColorFromHex("#4caf50");
        public static readonly Color OrderStatusCook = Util.ColorFromHex("#fb8c00");
        public static readonly Color OrderStatusCooked = Util.ColorFromHex("#2196f3");
        public static readonly Color OrderStatusTransfered = Util.ColorFromHex("#673ab7");
        public static readonly Color OrderStatusClosed = Util.ColorFromHex("#9e9e9e");

        /// <summary>
        /// TerminalStatusUndefined shares #909090 with Weight, FormGrayListView and Gray. These
        /// three terminal entries use upper-case hex digits, which give the intended color only if
        /// Util.ColorFromHex accepts either case.
        /// </summary>
        public static readonly Color TerminalStatusAvailable = Util.ColorFromHex("#8BC34A");
        public static readonly Color TerminalStatusNotAvailable = Util.ColorFromHex("#F44336");
        public static readonly Color TerminalStatusUndefined = Util.ColorFromHex("#909090");

        public static readonly Color IsSelfServiceTag = Util.ColorFromHex("#bc0000");
        public static readonly Color IsSelfServiceTagText = Util.ColorFromHex("#ffffff");
        public static readonly Color OrderTypeFormBG = Util.ColorFromHex("#00fdcc05");
        public static readonly Color OrderTypeFormText = Util.ColorFromHex("#00000000");

        public static readonly Color OrderTypeFormItemBG = Util.ColorFromHex("#00fdcc05");
        public static readonly Color OrderTypeFormItemText = Util.ColorFromHex("#00000000");
        public static readonly Color OrderTypeFormItemSelectBG = Util.ColorFromHex("#00bc0000");
        public static readonly Color OrderTypeFormItemSelectText = Util.ColorFromHex("#00ffffff");
        public static readonly Color OrderTypeFormItemSelectDescription = Util.ColorFromHex("#00ffffff");

        public static readonly Color ToastBG = Util.ColorFromHex("#282c32");
        public static readonly Color ToastText = Util.ColorFromHex("#ffffff");

        public static readonly Color Gray = Util.ColorFromHex("#909090");

        public static readonly Color Black = Util.ColorFromHex("#000000");

        public static readonly Color ButtonModifierBG = Util.ColorFromHex("#828282");
        public static readonly Color ButtonModifierBG2 = Util.ColorFromHex("#828282");

        public static readonly Color ToastButtonText = Util.ColorFromHex("#3adaff");
        /// <summary>
        /// This is ToastButtonText's 3adaff behind an 80 pair. Under #AARRGGBB that is the same
        /// cyan at half opacity for the pressed state.
        /// </summary>
        public static readonly Color ToastButtonPressedText = Util.ColorFromHex("#803adaff");
    }
}
