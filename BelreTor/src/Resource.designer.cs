#pragma warning disable 1591

namespace BelreTor {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
			global::Android.Dialog.Resource.Drawable.dialog_disclosure = 2130837529;
			global::Android.Dialog.Resource.Drawable.expander_ic_minimized = 2130837532;
			global::Android.Dialog.Resource.Id.dialog_BoolField = 2131361841;
			global::Android.Dialog.Resource.Id.dialog_Button = 2131361842;
			global::Android.Dialog.Resource.Id.dialog_DisclosureField = 2131361848;
			global::Android.Dialog.Resource.Id.dialog_HtmlField = 2131361846;
			global::Android.Dialog.Resource.Id.dialog_ImageLeft = 2131361844;
			global::Android.Dialog.Resource.Id.dialog_ImageRight = 2131361839;
			global::Android.Dialog.Resource.Id.dialog_LabelField = 2131361837;
			global::Android.Dialog.Resource.Id.dialog_LabelPercentageField = 2131361840;
			global::Android.Dialog.Resource.Id.dialog_LabelSubtextField = 2131361838;
			global::Android.Dialog.Resource.Id.dialog_Panel = 2131361847;
			global::Android.Dialog.Resource.Id.dialog_RadioButtonList = 2131361849;
			global::Android.Dialog.Resource.Id.dialog_SliderField = 2131361845;
			global::Android.Dialog.Resource.Id.dialog_Spinner = 2131361850;
			global::Android.Dialog.Resource.Id.dialog_ValueField = 2131361843;
			global::Android.Dialog.Resource.Layout.dialog_achievements = 2130903047;
			global::Android.Dialog.Resource.Layout.dialog_boolfieldleft = 2130903048;
			global::Android.Dialog.Resource.Layout.dialog_boolfieldright = 2130903049;
			global::Android.Dialog.Resource.Layout.dialog_boolfieldsubleft = 2130903050;
			global::Android.Dialog.Resource.Layout.dialog_boolfieldsubright = 2130903051;
			global::Android.Dialog.Resource.Layout.dialog_button = 2130903052;
			global::Android.Dialog.Resource.Layout.dialog_datefield = 2130903053;
			global::Android.Dialog.Resource.Layout.dialog_fieldsetlabel = 2130903054;
			global::Android.Dialog.Resource.Layout.dialog_floatimage = 2130903055;
			global::Android.Dialog.Resource.Layout.dialog_html = 2130903056;
			global::Android.Dialog.Resource.Layout.dialog_labelfieldbelow = 2130903057;
			global::Android.Dialog.Resource.Layout.dialog_labelfieldright = 2130903058;
			global::Android.Dialog.Resource.Layout.dialog_multiline_labelfieldbelow = 2130903059;
			global::Android.Dialog.Resource.Layout.dialog_onofffieldright = 2130903060;
			global::Android.Dialog.Resource.Layout.dialog_panel = 2130903061;
			global::Android.Dialog.Resource.Layout.dialog_root = 2130903062;
			global::Android.Dialog.Resource.Layout.dialog_selectlist = 2130903063;
			global::Android.Dialog.Resource.Layout.dialog_selectlistfield = 2130903064;
			global::Android.Dialog.Resource.Layout.dialog_stringfieldlarge = 2130903065;
			global::Android.Dialog.Resource.Layout.dialog_textarea = 2130903066;
			global::Android.Dialog.Resource.Layout.dialog_textfieldbelow = 2130903067;
			global::Android.Dialog.Resource.Layout.dialog_textfieldright = 2130903068;
			global::Microsoft.IdentityModel.Clients.ActiveDirectory.Resource.Id.agentWebView = 2131362024;
			global::Microsoft.IdentityModel.Clients.ActiveDirectory.Resource.Layout.WebAuthenticationBroker = 2130903111;
			global::Microsoft.IdentityModel.Clients.ActiveDirectory.Resource.String.ApplicationName = 2131034113;
			global::SybeTo.Resource.String.ApplicationName = 2131034113;
			global::SybeTo.Resource.String.Hello = 2131034112;
			global::ZXing.Mobile.Resource.Id.contentFrame = 2131362025;
			global::ZXing.Mobile.Resource.Layout.zxingscanneractivitylayout = 2130903112;
			global::ZXing.Mobile.Resource.Layout.zxingscannerfragmentlayout = 2130903113;
		}
		
		public class Attribute {
			
			// aapt resource value: 0x7f010010
			public const int ambientEnabled = 2130771984;
			
			// aapt resource value: 0x7f01001a
			public const int buttonSize = 2130771994;
			
			// aapt resource value: 0x7f010001
			public const int cameraBearing = 2130771969;
			
			// aapt resource value: 0x7f010012
			public const int cameraMaxZoomPreference = 2130771986;
			
			// aapt resource value: 0x7f010011
			public const int cameraMinZoomPreference = 2130771985;
			
			// aapt resource value: 0x7f010002
			public const int cameraTargetLat = 2130771970;
			
			// aapt resource value: 0x7f010003
			public const int cameraTargetLng = 2130771971;
			
			// aapt resource value: 0x7f010004
			public const int cameraTilt = 2130771972;
			
			// aapt resource value: 0x7f010005
			public const int cameraZoom = 2130771973;
			
			// aapt resource value: 0x7f010019
			public const int circleCrop = 2130771993;
			
			// aapt resource value: 0x7f01001b
			public const int colorScheme = 2130771995;
			
			// aapt resource value: 0x7f010018
			public const int imageAspectRatio = 2130771992;
			
			// aapt resource value: 0x7f010017
			public const int imageAspectRatioAdjust = 2130771991;
			
			// aapt resource value: 0x7f010015
			public const int latLngBoundsNorthEastLatitude = 2130771989;
			
			// aapt resource value: 0x7f010016
			public const int latLngBoundsNorthEastLongitude = 2130771990;
			
			// aapt resource value: 0x7f010013
			public const int latLngBoundsSouthWestLatitude = 2130771987;
			
			// aapt resource value: 0x7f010014
			public const int latLngBoundsSouthWestLongitude = 2130771988;
			
			// aapt resource value: 0x7f010006
			public const int liteMode = 2130771974;
			
			// aapt resource value: 0x7f010000
			public const int mapType = 2130771968;
			
			// aapt resource value: 0x7f01001c
			public const int scopeUris = 2130771996;
			
			// aapt resource value: 0x7f010007
			public const int uiCompass = 2130771975;
			
			// aapt resource value: 0x7f01000f
			public const int uiMapToolbar = 2130771983;
			
			// aapt resource value: 0x7f010008
			public const int uiRotateGestures = 2130771976;
			
			// aapt resource value: 0x7f010009
			public const int uiScrollGestures = 2130771977;
			
			// aapt resource value: 0x7f01000a
			public const int uiTiltGestures = 2130771978;
			
			// aapt resource value: 0x7f01000b
			public const int uiZoomControls = 2130771979;
			
			// aapt resource value: 0x7f01000c
			public const int uiZoomGestures = 2130771980;
			
			// aapt resource value: 0x7f01000d
			public const int useViewLifecycle = 2130771981;
			
			// aapt resource value: 0x7f01000e
			public const int zOrderOnTop = 2130771982;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Color {
			
			// aapt resource value: 0x7f06000a
			public const int OrangeButtonFocused = 2131099658;
			
			// aapt resource value: 0x7f060008
			public const int OrangeButtonNormal = 2131099656;
			
			// aapt resource value: 0x7f060009
			public const int OrangeButtonPressed = 2131099657;
			
			// aapt resource value: 0x7f06000b
			public const int common_google_signin_btn_text_dark = 2131099659;
			
			// aapt resource value: 0x7f060000
			public const int common_google_signin_btn_text_dark_default = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int common_google_signin_btn_text_dark_disabled = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int common_google_signin_btn_text_dark_focused = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int common_google_signin_btn_text_dark_pressed = 2131099651;
			
			// aapt resource value: 0x7f06000c
			public const int common_google_signin_btn_text_light = 2131099660;
			
			// aapt resource value: 0x7f060004
			public const int common_google_signin_btn_text_light_default = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int common_google_signin_btn_text_light_disabled = 2131099653;
			
			// aapt resource value: 0x7f060006
			public const int common_google_signin_btn_text_light_focused = 2131099654;
			
			// aapt resource value: 0x7f060007
			public const int common_google_signin_btn_text_light_pressed = 2131099655;
			
			// aapt resource value: 0x7f06000d
			public const int OrangeButton = 2131099661;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public class Dimension {
			
			// aapt resource value: 0x7f080002
			public const int login_margin_left = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int login_margin_right = 2131230723;
			
			// aapt resource value: 0x7f080000
			public const int login_segment_height = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int login_textview_height = 2131230721;
			
			// aapt resource value: 0x7f080004
			public const int login_textview_spacer = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int timesheet_week_header_height = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int timesheet_week_startday_width = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int timesheet_week_startday_width_minus_20 = 2131230727;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int PELNELINIphone80 = 2130837504;
			
			// aapt resource value: 0x7f020034
			public const int attach2 = 2130837556;
			
			// aapt resource value: 0x7f020001
			public const int Attachment = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int Availability = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int Camera = 2130837507;
			
			// aapt resource value: 0x7f020035
			public const int CheckBoxOff = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int CheckBoxOn = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int Checked = 2130837559;
			
			// aapt resource value: 0x7f020004
			public const int common_full_open_on_phone = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int common_google_signin_btn_icon_dark = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int common_google_signin_btn_icon_dark_disabled = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int common_google_signin_btn_icon_dark_focused = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int common_google_signin_btn_icon_dark_normal = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int common_google_signin_btn_icon_dark_pressed = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int common_google_signin_btn_icon_light = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int common_google_signin_btn_icon_light_disabled = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int common_google_signin_btn_icon_light_focused = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int common_google_signin_btn_icon_light_normal = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int common_google_signin_btn_icon_light_pressed = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int common_google_signin_btn_text_dark = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int common_google_signin_btn_text_dark_disabled = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int common_google_signin_btn_text_dark_focused = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int common_google_signin_btn_text_dark_normal = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int common_google_signin_btn_text_dark_pressed = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int common_google_signin_btn_text_light = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int common_google_signin_btn_text_light_disabled = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int common_google_signin_btn_text_light_focused = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int common_google_signin_btn_text_light_normal = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int common_google_signin_btn_text_light_pressed = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int dialog_disclosure = 2130837529;
			
			// aapt resource value: 0x7f020038
			public const int drawer_shadow = 2130837560;
			
			// aapt resource value: 0x7f02001a
			public const int drawer_shadow_dark = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int drawer_shadow_light = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int expander_ic_minimized = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int Expenses = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int ic_drawer_dark = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int ic_drawer_light = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int ic_menu_refresh = 2130837536;
			
			// aapt resource value: 0x7f020039
			public const int ic_menu_white_24dp = 2130837561;
			
			// aapt resource value: 0x7f020021
			public const int Icon = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int iconts40 = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int LeaveRequests = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int LocationSelector = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int NavigateRight = 2130837541;
			
			// aapt resource value: 0x7f02003a
			public const int no_tick = 2130837562;
			
			// aapt resource value: 0x7f020026
			public const int NoteIcon = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int NotSelectedIcon = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int OrangeSelector = 2130837544;
			
			// aapt resource value: 0x7f02003b
			public const int PIEGraphTransparentLogo = 2130837563;
			
			// aapt resource value: 0x7f020029
			public const int powered_by_google_on_non_white = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int powered_by_google_on_white = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int roundcorners = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int Search = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int SelectedIcon = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int SratMobileP960 = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int ObraVex = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int ObraVexP1136 = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int ObraVexP480 = 2130837553;
			
			// aapt resource value: 0x7f02003c
			public const int staramp_transp = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int starfooter = 2130837565;
			
			// aapt resource value: 0x7f02003e
			public const int tick = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int tickmark = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int tickmarkNone = 2130837568;
			
			// aapt resource value: 0x7f020032
			public const int TimeSheet = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int Trash = 2130837555;
			
			// aapt resource value: 0x7f020041
			public const int Unchecked = 2130837569;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f0a001e
			public const int Accessory = 2131361822;
			
			// aapt resource value: 0x7f0a00f3
			public const int ActionBar_Back = 2131362035;
			
			// aapt resource value: 0x7f0a00f4
			public const int ActionBar_Center = 2131362036;
			
			// aapt resource value: 0x7f0a00f5
			public const int ActionBar_Right = 2131362037;
			
			// aapt resource value: 0x7f0a00a8
			public const int Address = 2131361960;
			
			// aapt resource value: 0x7f0a00a7
			public const int AllButton = 2131361959;
			
			// aapt resource value: 0x7f0a0064
			public const int ApproveButton = 2131361892;
			
			// aapt resource value: 0x7f0a00ff
			public const int ApproveClientLine = 2131362047;
			
			// aapt resource value: 0x7f0a0100
			public const int ApproveDateLine = 2131362048;
			
			// aapt resource value: 0x7f0a0101
			public const int ApproveDayItemsListView = 2131362049;
			
			// aapt resource value: 0x7f0a0103
			public const int ApproveHoursLine = 2131362051;
			
			// aapt resource value: 0x7f0a0011
			public const int ApproveIndicator = 2131361809;
			
			// aapt resource value: 0x7f0a0104
			public const int ApproveItemsListView = 2131362052;
			
			// aapt resource value: 0x7f0a0105
			public const int ApproveJobLine = 2131362053;
			
			// aapt resource value: 0x7f0a0107
			public const int ApproveTaskLine = 2131362055;
			
			// aapt resource value: 0x7f0a004c
			public const int ApprovedListButton = 2131361868;
			
			// aapt resource value: 0x7f0a0062
			public const int ApproverList = 2131361890;
			
			// aapt resource value: 0x7f0a0043
			public const int Attachment = 2131361859;
			
			// aapt resource value: 0x7f0a00ac
			public const int BoolField = 2131361964;
			
			// aapt resource value: 0x7f0a008e
			public const int CancelButton = 2131361934;
			
			// aapt resource value: 0x7f0a0116
			public const int CheckBox = 2131362070;
			
			// aapt resource value: 0x7f0a0070
			public const int ClaimPeriod = 2131361904;
			
			// aapt resource value: 0x7f0a0065
			public const int ClearButton = 2131361893;
			
			// aapt resource value: 0x7f0a0015
			public const int Client = 2131361813;
			
			// aapt resource value: 0x7f0a0069
			public const int ClientName = 2131361897;
			
			// aapt resource value: 0x7f0a00d2
			public const int DailyTimeItem = 2131362002;
			
			// aapt resource value: 0x7f0a0012
			public const int Date = 2131361810;
			
			// aapt resource value: 0x7f0a002a
			public const int Day = 2131361834;
			
			// aapt resource value: 0x7f0a0023
			public const int DayDetailHeader = 2131361827;
			
			// aapt resource value: 0x7f0a0027
			public const int DayDetailList = 2131361831;
			
			// aapt resource value: 0x7f0a0022
			public const int DayDetailView = 2131361826;
			
			// aapt resource value: 0x7f0a0028
			public const int DayDetailsFooter = 2131361832;
			
			// aapt resource value: 0x7f0a0071
			public const int Deadline = 2131361905;
			
			// aapt resource value: 0x7f0a00a5
			public const int DefaultButton = 2131361957;
			
			// aapt resource value: 0x7f0a008a
			public const int DeleteButton = 2131361930;
			
			// aapt resource value: 0x7f0a0021
			public const int DeleteButtonLarge = 2131361825;
			
			// aapt resource value: 0x7f0a00ae
			public const int DetailView = 2131361966;
			
			// aapt resource value: 0x7f0a0094
			public const int Distance = 2131361940;
			
			// aapt resource value: 0x7f0a009c
			public const int DistanceButton = 2131361948;
			
			// aapt resource value: 0x7f0a0093
			public const int DistanceView = 2131361939;
			
			// aapt resource value: 0x7f0a0098
			public const int EditLocationButton = 2131361944;
			
			// aapt resource value: 0x7f0a00e7
			public const int EndDate = 2131362023;
			
			// aapt resource value: 0x7f0a00e6
			public const int EndDay = 2131362022;
			
			// aapt resource value: 0x7f0a0020
			public const int EndTime = 2131361824;
			
			// aapt resource value: 0x7f0a003d
			public const int ErrorMessage = 2131361853;
			
			// aapt resource value: 0x7f0a003b
			public const int ExceptionView = 2131361851;
			
			// aapt resource value: 0x7f0a013a
			public const int ExpDetailsMain = 2131362106;
			
			// aapt resource value: 0x7f0a013b
			public const int ExpDetailsMenu = 2131362107;
			
			// aapt resource value: 0x7f0a0046
			public const int ExpDetailsView = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int ExpDetailsViewContent = 2131361863;
			
			// aapt resource value: 0x7f0a0140
			public const int ExpEntryDate = 2131362112;
			
			// aapt resource value: 0x7f0a0141
			public const int ExpEntryListDetails = 2131362113;
			
			// aapt resource value: 0x7f0a0142
			public const int ExpEntryListEntryType = 2131362114;
			
			// aapt resource value: 0x7f0a0143
			public const int ExpEntryListMenu1 = 2131362115;
			
			// aapt resource value: 0x7f0a0144
			public const int ExpEntryListMenu2 = 2131362116;
			
			// aapt resource value: 0x7f0a0145
			public const int ExpEntryListMenu3 = 2131362117;
			
			// aapt resource value: 0x7f0a0146
			public const int ExpEntryListTopBar = 2131362118;
			
			// aapt resource value: 0x7f0a0147
			public const int ExpEntryListValue = 2131362119;
			
			// aapt resource value: 0x7f0a0148
			public const int ExpEntryMonth = 2131362120;
			
			// aapt resource value: 0x7f0a0149
			public const int ExpFormScrollView = 2131362121;
			
			// aapt resource value: 0x7f0a005e
			public const int ExpSelectApproverView = 2131361886;
			
			// aapt resource value: 0x7f0a006c
			public const int ExpTotalView = 2131361900;
			
			// aapt resource value: 0x7f0a006b
			public const int ExpTotalViewContent = 2131361899;
			
			// aapt resource value: 0x7f0a013d
			public const int ExpenseLinearLayout = 2131362109;
			
			// aapt resource value: 0x7f0a00a6
			public const int FavouriteButton = 2131361958;
			
			// aapt resource value: 0x7f0a0097
			public const int FindLocationButton = 2131361943;
			
			// aapt resource value: 0x7f0a0086
			public const int FooterTotal = 2131361926;
			
			// aapt resource value: 0x7f0a0085
			public const int FooterTotalType = 2131361925;
			
			// aapt resource value: 0x7f0a005c
			public const int Forename = 2131361884;
			
			// aapt resource value: 0x7f0a0061
			public const int Header = 2131361889;
			
			// aapt resource value: 0x7f0a0088
			public const int HeaderClient = 2131361928;
			
			// aapt resource value: 0x7f0a0019
			public const int HeaderDate = 2131361817;
			
			// aapt resource value: 0x7f0a0087
			public const int HeaderJob = 2131361927;
			
			// aapt resource value: 0x7f0a001a
			public const int HeaderPeriod = 2131361818;
			
			// aapt resource value: 0x7f0a00a3
			public const int HomeButton = 2131361955;
			
			// aapt resource value: 0x7f0a0080
			public const int HomeView = 2131361920;
			
			// aapt resource value: 0x7f0a0016
			public const int Job = 2131361814;
			
			// aapt resource value: 0x7f0a004d
			public const int JobDetailsFooter = 2131361869;
			
			// aapt resource value: 0x7f0a0048
			public const int JobDetailsHeader = 2131361864;
			
			// aapt resource value: 0x7f0a004e
			public const int JobDetailsList = 2131361870;
			
			// aapt resource value: 0x7f0a008b
			public const int JobDetailsView = 2131361931;
			
			// aapt resource value: 0x7f0a006a
			public const int JobName = 2131361898;
			
			// aapt resource value: 0x7f0a0073
			public const int JobTotalFooter = 2131361907;
			
			// aapt resource value: 0x7f0a0074
			public const int JobTotalList = 2131361908;
			
			// aapt resource value: 0x7f0a008c
			public const int JobTotalView = 2131361932;
			
			// aapt resource value: 0x7f0a009e
			public const int LL1 = 2131361950;
			
			// aapt resource value: 0x7f0a00a0
			public const int LabelDescription = 2131361952;
			
			// aapt resource value: 0x7f0a0056
			public const int LabelField = 2131361878;
			
			// aapt resource value: 0x7f0a0182
			public const int LeftButton = 2131362178;
			
			// aapt resource value: 0x7f0a00bc
			public const int LocalButton = 2131361980;
			
			// aapt resource value: 0x7f0a009f
			public const int Location = 2131361951;
			
			// aapt resource value: 0x7f0a00a1
			public const int LocationDescription = 2131361953;
			
			// aapt resource value: 0x7f0a009b
			public const int LocationList = 2131361947;
			
			// aapt resource value: 0x7f0a0053
			public const int MapAccessory = 2131361875;
			
			// aapt resource value: 0x7f0a0090
			public const int MapExpenseView = 2131361936;
			
			// aapt resource value: 0x7f0a002b
			public const int Minimum = 2131361835;
			
			// aapt resource value: 0x7f0a0045
			public const int Month = 2131361861;
			
			// aapt resource value: 0x7f0a009a
			public const int MoveDownButton = 2131361946;
			
			// aapt resource value: 0x7f0a0099
			public const int MoveUpButton = 2131361945;
			
			// aapt resource value: 0x7f0a008d
			public const int MyButton = 2131361933;
			
			// aapt resource value: 0x7f0a00b0
			public const int NewEntryContent = 2131361968;
			
			// aapt resource value: 0x7f0a00af
			public const int NewEntryLL = 2131361967;
			
			// aapt resource value: 0x7f0a00ad
			public const int NewEntryView = 2131361965;
			
			// aapt resource value: 0x7f0a0089
			public const int NoteIndicator = 2131361929;
			
			// aapt resource value: 0x7f0a001f
			public const int Notes = 2131361823;
			
			// aapt resource value: 0x7f0a00a4
			public const int OfficeButton = 2131361956;
			
			// aapt resource value: 0x7f0a0063
			public const int RecallButton = 2131361891;
			
			// aapt resource value: 0x7f0a00ba
			public const int ReceiptFileView = 2131361978;
			
			// aapt resource value: 0x7f0a00c2
			public const int Register3rdPartySegmentButton = 2131361986;
			
			// aapt resource value: 0x7f0a00c1
			public const int RegisterStarSegmentButton = 2131361985;
			
			// aapt resource value: 0x7f0a01aa
			public const int RightButton = 2131362218;
			
			// aapt resource value: 0x7f0a0096
			public const int RoundTrip = 2131361942;
			
			// aapt resource value: 0x7f0a0095
			public const int RoundTripLabel = 2131361941;
			
			// aapt resource value: 0x7f0a0091
			public const int RouteDescView = 2131361937;
			
			// aapt resource value: 0x7f0a0092
			public const int RouteDescription = 2131361938;
			
			// aapt resource value: 0x7f0a01b5
			public const int SearchBar = 2131362229;
			
			// aapt resource value: 0x7f0a005f
			public const int SearchFilterView = 2131361887;
			
			// aapt resource value: 0x7f0a008f
			public const int SearchListview = 2131361935;
			
			// aapt resource value: 0x7f0a00a2
			public const int SearchView = 2131361954;
			
			// aapt resource value: 0x7f0a0049
			public const int SegmentLayout = 2131361865;
			
			// aapt resource value: 0x7f0a00bd
			public const int ServerButton = 2131361981;
			
			// aapt resource value: 0x7f0a009d
			public const int ShowMapButton = 2131361949;
			
			// aapt resource value: 0x7f0a00c0
			public const int SignInSegmentButton = 2131361984;
			
			// aapt resource value: 0x7f0a005b
			public const int StaffRef = 2131361883;
			
			// aapt resource value: 0x7f0a001d
			public const int Stage = 2131361821;
			
			// aapt resource value: 0x7f0a0040
			public const int StageHeader = 2131361856;
			
			// aapt resource value: 0x7f0a00bf
			public const int StarLoginViewContent = 2131361983;
			
			// aapt resource value: 0x7f0a00e5
			public const int StartDate = 2131362021;
			
			// aapt resource value: 0x7f0a00e4
			public const int StartDay = 2131362020;
			
			// aapt resource value: 0x7f0a001c
			public const int StartTime = 2131361820;
			
			// aapt resource value: 0x7f0a01c5
			public const int SubmitFinishLayout = 2131362245;
			
			// aapt resource value: 0x7f0a004b
			public const int SubmittedButton = 2131361867;
			
			// aapt resource value: 0x7f0a005d
			public const int Surname = 2131361885;
			
			// aapt resource value: 0x7f0a00ab
			public const int SwitchField = 2131361963;
			
			// aapt resource value: 0x7f0a0013
			public const int Task = 2131361811;
			
			// aapt resource value: 0x7f0a00d1
			public const int TimesheetTotalItem = 2131362001;
			
			// aapt resource value: 0x7f0a00d9
			public const int TimesheetTotalView = 2131362009;
			
			// aapt resource value: 0x7f0a006d
			public const int TimesheetWeekFrame = 2131361901;
			
			// aapt resource value: 0x7f0a0072
			public const int TimesheetWeekViewer = 2131361906;
			
			// aapt resource value: 0x7f0a0014
			public const int Total = 2131361812;
			
			// aapt resource value: 0x7f0a002c
			public const int UnderOver = 2131361836;
			
			// aapt resource value: 0x7f0a004a
			public const int UnsubmittedButton = 2131361866;
			
			// aapt resource value: 0x7f0a003c
			public const int UserNotes = 2131361852;
			
			// aapt resource value: 0x7f0a0067
			public const int ValueField = 2131361895;
			
			// aapt resource value: 0x7f0a00ec
			public const int abBack = 2131362028;
			
			// aapt resource value: 0x7f0a00ed
			public const int abRight = 2131362029;
			
			// aapt resource value: 0x7f0a00ee
			public const int abTitle = 2131362030;
			
			// aapt resource value: 0x7f0a00ea
			public const int ab_square = 2131362026;
			
			// aapt resource value: 0x7f0a00eb
			public const int ab_title = 2131362027;
			
			// aapt resource value: 0x7f0a00f8
			public const int actionBarTitleId = 2131362040;
			
			// aapt resource value: 0x7f0a00ef
			public const int action_bar_left_text = 2131362031;
			
			// aapt resource value: 0x7f0a00f0
			public const int action_bar_right_text = 2131362032;
			
			// aapt resource value: 0x7f0a00f1
			public const int action_bar_title = 2131362033;
			
			// aapt resource value: 0x7f0a00f2
			public const int action_title = 2131362034;
			
			// aapt resource value: 0x7f0a00f6
			public const int actionbarBackTitle = 2131362038;
			
			// aapt resource value: 0x7f0a00f7
			public const int actionbarRightTitle = 2131362039;
			
			// aapt resource value: 0x7f0a00f9
			public const int activityTimesheets_Cancel = 2131362041;
			
			// aapt resource value: 0x7f0a00fa
			public const int activityTimesheets_Submit = 2131362042;
			
			// aapt resource value: 0x7f0a0005
			public const int adjust_height = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int adjust_width = 2131361798;
			
			// aapt resource value: 0x7f0a00e8
			public const int agentWebView = 2131362024;
			
			// aapt resource value: 0x7f0a00fb
			public const int allButton = 2131362043;
			
			// aapt resource value: 0x7f0a00fe
			public const int approveButton = 2131362046;
			
			// aapt resource value: 0x7f0a0108
			public const int approveTimesheetButton = 2131362056;
			
			// aapt resource value: 0x7f0a00fc
			public const int approve_day_view = 2131362044;
			
			// aapt resource value: 0x7f0a00fd
			public const int approve_job_view = 2131362045;
			
			// aapt resource value: 0x7f0a0102
			public const int approvedSegment = 2131362050;
			
			// aapt resource value: 0x7f0a0106
			public const int approverView = 2131362054;
			
			// aapt resource value: 0x7f0a000a
			public const int auto = 2131361802;
			
			// aapt resource value: 0x7f0a0109
			public const int availabilityButton = 2131362057;
			
			// aapt resource value: 0x7f0a010a
			public const int back = 2131362058;
			
			// aapt resource value: 0x7f0a000d
			public const int backLabel = 2131361805;
			
			// aapt resource value: 0x7f0a010b
			public const int badgeButtonId = 2131362059;
			
			// aapt resource value: 0x7f0a010c
			public const int barcodeEngineerInfo = 2131362060;
			
			// aapt resource value: 0x7f0a010d
			public const int barcodeImage = 2131362061;
			
			// aapt resource value: 0x7f0a010e
			public const int barcodeInstructions = 2131362062;
			
			// aapt resource value: 0x7f0a010f
			public const int barcodeSettingInfo = 2131362063;
			
			// aapt resource value: 0x7f0a0110
			public const int base_linear_layout = 2131362064;
			
			// aapt resource value: 0x7f0a005a
			public const int btnAttachment = 2131361882;
			
			// aapt resource value: 0x7f0a0083
			public const int btnAvailability = 2131361923;
			
			// aapt resource value: 0x7f0a0058
			public const int btnCamera = 2131361880;
			
			// aapt resource value: 0x7f0a0111
			public const int btnDelete = 2131362065;
			
			// aapt resource value: 0x7f0a0084
			public const int btnExpenses = 2131361924;
			
			// aapt resource value: 0x7f0a0082
			public const int btnLeaveRequests = 2131361922;
			
			// aapt resource value: 0x7f0a0112
			public const int btnLeft = 2131362066;
			
			// aapt resource value: 0x7f0a0057
			public const int btnSearch = 2131361879;
			
			// aapt resource value: 0x7f0a0081
			public const int btnTimesheet = 2131361921;
			
			// aapt resource value: 0x7f0a0059
			public const int btnTrash = 2131361881;
			
			// aapt resource value: 0x7f0a0113
			public const int button1 = 2131362067;
			
			// aapt resource value: 0x7f0a00b8
			public const int buttonFragment = 2131361976;
			
			// aapt resource value: 0x7f0a00b9
			public const int buttonGenerate = 2131361977;
			
			// aapt resource value: 0x7f0a00b6
			public const int buttonScanContinuous = 2131361974;
			
			// aapt resource value: 0x7f0a00b7
			public const int buttonScanCustomView = 2131361975;
			
			// aapt resource value: 0x7f0a00b5
			public const int buttonScanDefaultView = 2131361973;
			
			// aapt resource value: 0x7f0a0114
			public const int canadian_exp_from_v2_ExpenseLayout = 2131362068;
			
			// aapt resource value: 0x7f0a0115
			public const int cancelButton = 2131362069;
			
			// aapt resource value: 0x7f0a0117
			public const int checkBox1 = 2131362071;
			
			// aapt resource value: 0x7f0a00db
			public const int chglabel = 2131362011;
			
			// aapt resource value: 0x7f0a00d4
			public const int chgtime = 2131362004;
			
			// aapt resource value: 0x7f0a0118
			public const int clearPictureIconView = 2131362072;
			
			// aapt resource value: 0x7f0a0119
			public const int clientNameView = 2131362073;
			
			// aapt resource value: 0x7f0a011a
			public const int completeContainer = 2131362074;
			
			// aapt resource value: 0x7f0a00ce
			public const int confirmPassword = 2131361998;
			
			// aapt resource value: 0x7f0a00cd
			public const int confirmPasswordLL = 2131361997;
			
			// aapt resource value: 0x7f0a011b
			public const int confirmPasswordLayout = 2131362075;
			
			// aapt resource value: 0x7f0a011c
			public const int container = 2131362076;
			
			// aapt resource value: 0x7f0a00e9
			public const int contentFrame = 2131362025;
			
			// aapt resource value: 0x7f0a007e
			public const int content_frame = 2131361918;
			
			// aapt resource value: 0x7f0a0054
			public const int content_frame1 = 2131361876;
			
			// aapt resource value: 0x7f0a00e3
			public const int dailytimeentries = 2131362019;
			
			// aapt resource value: 0x7f0a00e0
			public const int dailytimeentry = 2131362016;
			
			// aapt resource value: 0x7f0a000b
			public const int dark = 2131361803;
			
			// aapt resource value: 0x7f0a011d
			public const int dateRangeView = 2131362077;
			
			// aapt resource value: 0x7f0a0075
			public const int date_ValueField = 2131361909;
			
			// aapt resource value: 0x7f0a011e
			public const int dayHeader = 2131362078;
			
			// aapt resource value: 0x7f0a007a
			public const int decimal_ValueField = 2131361914;
			
			// aapt resource value: 0x7f0a011f
			public const int defaultButton = 2131362079;
			
			// aapt resource value: 0x7f0a0120
			public const int defaultView = 2131362080;
			
			// aapt resource value: 0x7f0a0121
			public const int deleteButton = 2131362081;
			
			// aapt resource value: 0x7f0a0122
			public const int detailClicentName = 2131362082;
			
			// aapt resource value: 0x7f0a0123
			public const int detailDescription = 2131362083;
			
			// aapt resource value: 0x7f0a0124
			public const int detailEnd = 2131362084;
			
			// aapt resource value: 0x7f0a0125
			public const int detailJobName = 2131362085;
			
			// aapt resource value: 0x7f0a0126
			public const int detailStageDescription = 2131362086;
			
			// aapt resource value: 0x7f0a0127
			public const int detailStart = 2131362087;
			
			// aapt resource value: 0x7f0a0128
			public const int detailTaskDescription = 2131362088;
			
			// aapt resource value: 0x7f0a0129
			public const int detailUnits = 2131362089;
			
			// aapt resource value: 0x7f0a0031
			public const int dialog_BoolField = 2131361841;
			
			// aapt resource value: 0x7f0a0032
			public const int dialog_Button = 2131361842;
			
			// aapt resource value: 0x7f0a0038
			public const int dialog_DisclosureField = 2131361848;
			
			// aapt resource value: 0x7f0a0036
			public const int dialog_HtmlField = 2131361846;
			
			// aapt resource value: 0x7f0a0034
			public const int dialog_ImageLeft = 2131361844;
			
			// aapt resource value: 0x7f0a002f
			public const int dialog_ImageRight = 2131361839;
			
			// aapt resource value: 0x7f0a002d
			public const int dialog_LabelField = 2131361837;
			
			// aapt resource value: 0x7f0a0030
			public const int dialog_LabelPercentageField = 2131361840;
			
			// aapt resource value: 0x7f0a002e
			public const int dialog_LabelSubtextField = 2131361838;
			
			// aapt resource value: 0x7f0a0037
			public const int dialog_Panel = 2131361847;
			
			// aapt resource value: 0x7f0a0039
			public const int dialog_RadioButtonList = 2131361849;
			
			// aapt resource value: 0x7f0a0035
			public const int dialog_SliderField = 2131361845;
			
			// aapt resource value: 0x7f0a003a
			public const int dialog_Spinner = 2131361850;
			
			// aapt resource value: 0x7f0a0033
			public const int dialog_ValueField = 2131361843;
			
			// aapt resource value: 0x7f0a012a
			public const int distance = 2131362090;
			
			// aapt resource value: 0x7f0a012b
			public const int distanceButton = 2131362091;
			
			// aapt resource value: 0x7f0a007d
			public const int drawer_layout = 2131361917;
			
			// aapt resource value: 0x7f0a012c
			public const int edit = 2131362092;
			
			// aapt resource value: 0x7f0a012d
			public const int editButton = 2131362093;
			
			// aapt resource value: 0x7f0a012e
			public const int editLocationButton = 2131362094;
			
			// aapt resource value: 0x7f0a00c4
			public const int emailName = 2131361988;
			
			// aapt resource value: 0x7f0a00c3
			public const int emailNameLL = 2131361987;
			
			// aapt resource value: 0x7f0a00c6
			public const int emailPassword = 2131361990;
			
			// aapt resource value: 0x7f0a00c5
			public const int emailPasswordLL = 2131361989;
			
			// aapt resource value: 0x7f0a012f
			public const int emailPasswordLayout = 2131362095;
			
			// aapt resource value: 0x7f0a003e
			public const int entireView = 2131361854;
			
			// aapt resource value: 0x7f0a0130
			public const int entryDeleteButton = 2131362096;
			
			// aapt resource value: 0x7f0a0131
			public const int entryLayout = 2131362097;
			
			// aapt resource value: 0x7f0a0132
			public const int entryText = 2131362098;
			
			// aapt resource value: 0x7f0a0133
			public const int entryTextLabel = 2131362099;
			
			// aapt resource value: 0x7f0a0134
			public const int errorView1 = 2131362100;
			
			// aapt resource value: 0x7f0a0135
			public const int errorView2 = 2131362101;
			
			// aapt resource value: 0x7f0a0136
			public const int exceptionView = 2131362102;
			
			// aapt resource value: 0x7f0a0137
			public const int expCancel = 2131362103;
			
			// aapt resource value: 0x7f0a0138
			public const int expClearReject = 2131362104;
			
			// aapt resource value: 0x7f0a0139
			public const int expClearRejectButton = 2131362105;
			
			// aapt resource value: 0x7f0a013c
			public const int expDone = 2131362108;
			
			// aapt resource value: 0x7f0a014a
			public const int expFrameLabelColon = 2131362122;
			
			// aapt resource value: 0x7f0a014b
			public const int expFrameUnit = 2131362123;
			
			// aapt resource value: 0x7f0a014c
			public const int expLaunchMulti = 2131362124;
			
			// aapt resource value: 0x7f0a014d
			public const int expLinearUnit = 2131362125;
			
			// aapt resource value: 0x7f0a014e
			public const int expListView = 2131362126;
			
			// aapt resource value: 0x7f0a014f
			public const int expNVGIconView = 2131362127;
			
			// aapt resource value: 0x7f0a0150
			public const int expPhotoHeader = 2131362128;
			
			// aapt resource value: 0x7f0a0152
			public const int expRCDeleteButton = 2131362130;
			
			// aapt resource value: 0x7f0a0153
			public const int expRCShowButton = 2131362131;
			
			// aapt resource value: 0x7f0a0154
			public const int expRCTakeButton = 2131362132;
			
			// aapt resource value: 0x7f0a0155
			public const int expRCTakeButtonCam = 2131362133;
			
			// aapt resource value: 0x7f0a0156
			public const int expRCTitleLabel = 2131362134;
			
			// aapt resource value: 0x7f0a0151
			public const int expRate = 2131362129;
			
			// aapt resource value: 0x7f0a0157
			public const int expReceiptCamera = 2131362135;
			
			// aapt resource value: 0x7f0a0158
			public const int expReceiptFrom = 2131362136;
			
			// aapt resource value: 0x7f0a0159
			public const int expReceiptRemove = 2131362137;
			
			// aapt resource value: 0x7f0a015a
			public const int expReceiptShow = 2131362138;
			
			// aapt resource value: 0x7f0a015b
			public const int expReceiptText = 2131362139;
			
			// aapt resource value: 0x7f0a015c
			public const int expRejectDescription = 2131362140;
			
			// aapt resource value: 0x7f0a015d
			public const int expRejectDetails = 2131362141;
			
			// aapt resource value: 0x7f0a015e
			public const int expRejectNotes = 2131362142;
			
			// aapt resource value: 0x7f0a015f
			public const int expSubmissionSearchbar = 2131362143;
			
			// aapt resource value: 0x7f0a0160
			public const int expTitle = 2131362144;
			
			// aapt resource value: 0x7f0a0161
			public const int expTitleText = 2131362145;
			
			// aapt resource value: 0x7f0a0164
			public const int expUnitStackView1 = 2131362148;
			
			// aapt resource value: 0x7f0a0165
			public const int expUnitStackView2 = 2131362149;
			
			// aapt resource value: 0x7f0a0163
			public const int expUnits = 2131362147;
			
			// aapt resource value: 0x7f0a013f
			public const int expenseTotalsView = 2131362111;
			
			// aapt resource value: 0x7f0a013e
			public const int expensesButton = 2131362110;
			
			// aapt resource value: 0x7f0a0162
			public const int expunitrateview = 2131362146;
			
			// aapt resource value: 0x7f0a0166
			public const int expunitview = 2131362150;
			
			// aapt resource value: 0x7f0a0167
			public const int favouriteButton = 2131362151;
			
			// aapt resource value: 0x7f0a0168
			public const int findLocationButton = 2131362152;
			
			// aapt resource value: 0x7f0a0169
			public const int formView = 2131362153;
			
			// aapt resource value: 0x7f0a016a
			public const int frag_content = 2131362154;
			
			// aapt resource value: 0x7f0a016b
			public const int frag_frame_layout = 2131362155;
			
			// aapt resource value: 0x7f0a016c
			public const int fragment_container = 2131362156;
			
			// aapt resource value: 0x7f0a004f
			public const int frameLayout1 = 2131361871;
			
			// aapt resource value: 0x7f0a0051
			public const int frameLayout2 = 2131361873;
			
			// aapt resource value: 0x7f0a001b
			public const int frameTOP = 2131361819;
			
			// aapt resource value: 0x7f0a016d
			public const int headerListTop = 2131362157;
			
			// aapt resource value: 0x7f0a007c
			public const int hhmm_ValueField = 2131361916;
			
			// aapt resource value: 0x7f0a016e
			public const int homeButton = 2131362158;
			
			// aapt resource value: 0x7f0a016f
			public const int homeContentView = 2131362159;
			
			// aapt resource value: 0x7f0a0000
			public const int hybrid = 2131361792;
			
			// aapt resource value: 0x7f0a0007
			public const int icon_only = 2131361799;
			
			// aapt resource value: 0x7f0a00b3
			public const int imageBarcode = 2131361971;
			
			// aapt resource value: 0x7f0a006e
			public const int imageView1 = 2131361902;
			
			// aapt resource value: 0x7f0a0170
			public const int imgTickMark = 2131362160;
			
			// aapt resource value: 0x7f0a007b
			public const int integer_ValueField = 2131361915;
			
			// aapt resource value: 0x7f0a0171
			public const int jobDetailsApproveButton = 2131362161;
			
			// aapt resource value: 0x7f0a0172
			public const int jobDetailsClientName = 2131362162;
			
			// aapt resource value: 0x7f0a0173
			public const int jobDetailsItemLinLayout = 2131362163;
			
			// aapt resource value: 0x7f0a0174
			public const int jobDetailsJobName = 2131362164;
			
			// aapt resource value: 0x7f0a0175
			public const int jobDetailsList = 2131362165;
			
			// aapt resource value: 0x7f0a0176
			public const int jobDetailsPanel = 2131362166;
			
			// aapt resource value: 0x7f0a0177
			public const int jobDetailsRecallButton = 2131362167;
			
			// aapt resource value: 0x7f0a0178
			public const int jobNameView = 2131362168;
			
			// aapt resource value: 0x7f0a017a
			public const int jobTimesheetView = 2131362170;
			
			// aapt resource value: 0x7f0a017b
			public const int jobTitleText = 2131362171;
			
			// aapt resource value: 0x7f0a017c
			public const int jobTotalSyncViewGroup = 2131362172;
			
			// aapt resource value: 0x7f0a017d
			public const int jobWipEntryView = 2131362173;
			
			// aapt resource value: 0x7f0a0179
			public const int jobsButton = 2131362169;
			
			// aapt resource value: 0x7f0a0041
			public const int layoutBODY = 2131361857;
			
			// aapt resource value: 0x7f0a0042
			public const int layoutBODYDetail = 2131361858;
			
			// aapt resource value: 0x7f0a003f
			public const int layoutTOP = 2131361855;
			
			// aapt resource value: 0x7f0a017e
			public const int lblHeader = 2131362174;
			
			// aapt resource value: 0x7f0a017f
			public const int lblSAName = 2131362175;
			
			// aapt resource value: 0x7f0a0180
			public const int lblSASurname = 2131362176;
			
			// aapt resource value: 0x7f0a0181
			public const int leaveRequestsButton = 2131362177;
			
			// aapt resource value: 0x7f0a0050
			public const int leftPane = 2131361872;
			
			// aapt resource value: 0x7f0a007f
			public const int left_drawer = 2131361919;
			
			// aapt resource value: 0x7f0a000c
			public const int light = 2131361804;
			
			// aapt resource value: 0x7f0a006f
			public const int linearLayout1 = 2131361903;
			
			// aapt resource value: 0x7f0a0029
			public const int linearLayoutDTIV = 2131361833;
			
			// aapt resource value: 0x7f0a0010
			public const int linearLayoutJDIV = 2131361808;
			
			// aapt resource value: 0x7f0a0068
			public const int linearLayoutJTIV = 2131361896;
			
			// aapt resource value: 0x7f0a0183
			public const int list = 2131362179;
			
			// aapt resource value: 0x7f0a0184
			public const int listPaddingLayout = 2131362180;
			
			// aapt resource value: 0x7f0a0185
			public const int listViewSearchDetail = 2131362181;
			
			// aapt resource value: 0x7f0a0186
			public const int llPickerArea = 2131362182;
			
			// aapt resource value: 0x7f0a0055
			public const int ll_frame1 = 2131361877;
			
			// aapt resource value: 0x7f0a0066
			public const int ll_frame2 = 2131361894;
			
			// aapt resource value: 0x7f0a0187
			public const int lo_btndelete = 2131362183;
			
			// aapt resource value: 0x7f0a0189
			public const int locationDescription = 2131362185;
			
			// aapt resource value: 0x7f0a018a
			public const int locationListView = 2131362186;
			
			// aapt resource value: 0x7f0a0188
			public const int location_address = 2131362184;
			
			// aapt resource value: 0x7f0a018b
			public const int locationsLinearLayout = 2131362187;
			
			// aapt resource value: 0x7f0a018c
			public const int miBackButton = 2131362188;
			
			// aapt resource value: 0x7f0a018d
			public const int miCenterPanel = 2131362189;
			
			// aapt resource value: 0x7f0a018e
			public const int miCenterTitle = 2131362190;
			
			// aapt resource value: 0x7f0a018f
			public const int miRightButton = 2131362191;
			
			// aapt resource value: 0x7f0a0190
			public const int miTitle = 2131362192;
			
			// aapt resource value: 0x7f0a00de
			public const int minlabel = 2131362014;
			
			// aapt resource value: 0x7f0a00d7
			public const int mintime = 2131362007;
			
			// aapt resource value: 0x7f0a0191
			public const int moveDownButton = 2131362193;
			
			// aapt resource value: 0x7f0a0192
			public const int moveUpButton = 2131362194;
			
			// aapt resource value: 0x7f0a00a9
			public const int mtdview = 2131361961;
			
			// aapt resource value: 0x7f0a0193
			public const int myButton = 2131362195;
			
			// aapt resource value: 0x7f0a0194
			public const int myPickerArrow = 2131362196;
			
			// aapt resource value: 0x7f0a0195
			public const int myStackProperties = 2131362197;
			
			// aapt resource value: 0x7f0a0196
			public const int newEntryFormLinearLayout = 2131362198;
			
			// aapt resource value: 0x7f0a00dc
			public const int nonchglabel = 2131362012;
			
			// aapt resource value: 0x7f0a00d5
			public const int nonchgtime = 2131362005;
			
			// aapt resource value: 0x7f0a0001
			public const int none = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int normal = 2131361794;
			
			// aapt resource value: 0x7f0a0197
			public const int noteText = 2131362199;
			
			// aapt resource value: 0x7f0a0198
			public const int officeButton = 2131362200;
			
			// aapt resource value: 0x7f0a0076
			public const int olddate_ValueField = 2131361910;
			
			// aapt resource value: 0x7f0a0017
			public const int pad1 = 2131361815;
			
			// aapt resource value: 0x7f0a0018
			public const int pad2 = 2131361816;
			
			// aapt resource value: 0x7f0a0044
			public const int pad4 = 2131361860;
			
			// aapt resource value: 0x7f0a00ca
			public const int password = 2131361994;
			
			// aapt resource value: 0x7f0a00c9
			public const int passwordLL = 2131361993;
			
			// aapt resource value: 0x7f0a019a
			public const int pickTimesheetWeek = 2131362202;
			
			// aapt resource value: 0x7f0a0199
			public const int pickerArrow = 2131362201;
			
			// aapt resource value: 0x7f0a019b
			public const int postTitle1 = 2131362203;
			
			// aapt resource value: 0x7f0a019c
			public const int preTitle1 = 2131362204;
			
			// aapt resource value: 0x7f0a019d
			public const int preTitle2 = 2131362205;
			
			// aapt resource value: 0x7f0a019e
			public const int progress_list = 2131362206;
			
			// aapt resource value: 0x7f0a019f
			public const int rateLinearUnit = 2131362207;
			
			// aapt resource value: 0x7f0a01a0
			public const int recallButton = 2131362208;
			
			// aapt resource value: 0x7f0a01a1
			public const int recallTimesheetButton = 2131362209;
			
			// aapt resource value: 0x7f0a01a2
			public const int receiptImageView = 2131362210;
			
			// aapt resource value: 0x7f0a00cc
			public const int regPassword = 2131361996;
			
			// aapt resource value: 0x7f0a00cb
			public const int regPasswordLL = 2131361995;
			
			// aapt resource value: 0x7f0a01a6
			public const int regPasswordLayout = 2131362214;
			
			// aapt resource value: 0x7f0a01a3
			public const int register3rdPartyButton = 2131362211;
			
			// aapt resource value: 0x7f0a01a4
			public const int registerButton = 2131362212;
			
			// aapt resource value: 0x7f0a01a5
			public const int registerOrSignIn = 2131362213;
			
			// aapt resource value: 0x7f0a01a7
			public const int rejectMessage = 2131362215;
			
			// aapt resource value: 0x7f0a0025
			public const int relativeLayout1 = 2131361829;
			
			// aapt resource value: 0x7f0a0026
			public const int relativeLayout2 = 2131361830;
			
			// aapt resource value: 0x7f0a00e1
			public const int relativeLayout3 = 2131362017;
			
			// aapt resource value: 0x7f0a0024
			public const int relativelayout2 = 2131361828;
			
			// aapt resource value: 0x7f0a01a8
			public const int resultsCenterView = 2131362216;
			
			// aapt resource value: 0x7f0a01a9
			public const int rightArrow = 2131362217;
			
			// aapt resource value: 0x7f0a01ab
			public const int rightButtonId = 2131362219;
			
			// aapt resource value: 0x7f0a01ac
			public const int rightImage = 2131362220;
			
			// aapt resource value: 0x7f0a000f
			public const int rightLabel = 2131361807;
			
			// aapt resource value: 0x7f0a0052
			public const int rightPane = 2131361874;
			
			// aapt resource value: 0x7f0a01ad
			public const int rlBottom = 2131362221;
			
			// aapt resource value: 0x7f0a01ae
			public const int rmImageButton1 = 2131362222;
			
			// aapt resource value: 0x7f0a01af
			public const int rmImageButton2 = 2131362223;
			
			// aapt resource value: 0x7f0a01b0
			public const int rmImageButton3 = 2131362224;
			
			// aapt resource value: 0x7f0a01b1
			public const int rmImageButton4 = 2131362225;
			
			// aapt resource value: 0x7f0a01b2
			public const int rmLabel = 2131362226;
			
			// aapt resource value: 0x7f0a01b3
			public const int roundTrip = 2131362227;
			
			// aapt resource value: 0x7f0a01b4
			public const int sameAsUnitRateMapIcon = 2131362228;
			
			// aapt resource value: 0x7f0a0003
			public const int satellite = 2131361795;
			
			// aapt resource value: 0x7f0a00e2
			public const int scrollView1 = 2131362018;
			
			// aapt resource value: 0x7f0a0060
			public const int searchBar = 2131361888;
			
			// aapt resource value: 0x7f0a00be
			public const int searchBar2 = 2131361982;
			
			// aapt resource value: 0x7f0a01b6
			public const int searchViewSearchDetail = 2131362230;
			
			// aapt resource value: 0x7f0a0077
			public const int search_ValueField = 2131361911;
			
			// aapt resource value: 0x7f0a01b7
			public const int selectApprover_Forename = 2131362231;
			
			// aapt resource value: 0x7f0a01b8
			public const int selectApprover_StaffRef = 2131362232;
			
			// aapt resource value: 0x7f0a01b9
			public const int selectApprover_Surname = 2131362233;
			
			// aapt resource value: 0x7f0a01ba
			public const int selectPictureIconView = 2131362234;
			
			// aapt resource value: 0x7f0a00aa
			public const int separator = 2131361962;
			
			// aapt resource value: 0x7f0a01bb
			public const int settings_basic_content = 2131362235;
			
			// aapt resource value: 0x7f0a01bc
			public const int settingsbtndone = 2131362236;
			
			// aapt resource value: 0x7f0a01bd
			public const int showMapButton = 2131362237;
			
			// aapt resource value: 0x7f0a01be
			public const int showTotalButton = 2131362238;
			
			// aapt resource value: 0x7f0a01bf
			public const int showTotals = 2131362239;
			
			// aapt resource value: 0x7f0a01c0
			public const int showTotalsButton = 2131362240;
			
			// aapt resource value: 0x7f0a00d0
			public const int signInButton = 2131362000;
			
			// aapt resource value: 0x7f0a00cf
			public const int signInButtonLL = 2131361999;
			
			// aapt resource value: 0x7f0a01c1
			public const int signinButton = 2131362241;
			
			// aapt resource value: 0x7f0a01c2
			public const int staffPasswordLayout = 2131362242;
			
			// aapt resource value: 0x7f0a01c3
			public const int staffRef = 2131362243;
			
			// aapt resource value: 0x7f0a0008
			public const int standard = 2131361800;
			
			// aapt resource value: 0x7f0a01c4
			public const int star_content = 2131362244;
			
			// aapt resource value: 0x7f0a01c6
			public const int submittedSegment = 2131362246;
			
			// aapt resource value: 0x7f0a01c7
			public const int svTimeSheetEntry = 2131362247;
			
			// aapt resource value: 0x7f0a01c8
			public const int switchField = 2131362248;
			
			// aapt resource value: 0x7f0a01c9
			public const int takePictureIconView = 2131362249;
			
			// aapt resource value: 0x7f0a01ca
			public const int tbtnField = 2131362250;
			
			// aapt resource value: 0x7f0a0004
			public const int terrain = 2131361796;
			
			// aapt resource value: 0x7f0a01cb
			public const int textEndDate = 2131362251;
			
			// aapt resource value: 0x7f0a01cc
			public const int textEndDay = 2131362252;
			
			// aapt resource value: 0x7f0a01cd
			public const int textLeft = 2131362253;
			
			// aapt resource value: 0x7f0a01ce
			public const int textRight = 2131362254;
			
			// aapt resource value: 0x7f0a01cf
			public const int textStartDate = 2131362255;
			
			// aapt resource value: 0x7f0a01d0
			public const int textStartDay = 2131362256;
			
			// aapt resource value: 0x7f0a01d1
			public const int textTitle = 2131362257;
			
			// aapt resource value: 0x7f0a00da
			public const int textView1 = 2131362010;
			
			// aapt resource value: 0x7f0a01d2
			public const int textView2 = 2131362258;
			
			// aapt resource value: 0x7f0a01d3
			public const int textView3 = 2131362259;
			
			// aapt resource value: 0x7f0a01d4
			public const int textViewClientName = 2131362260;
			
			// aapt resource value: 0x7f0a01d5
			public const int textViewJobTitle = 2131362261;
			
			// aapt resource value: 0x7f0a01d6
			public const int textViewTSDay = 2131362262;
			
			// aapt resource value: 0x7f0a01d7
			public const int textViewTSPeriodDate = 2131362263;
			
			// aapt resource value: 0x7f0a0079
			public const int text_ValueField = 2131361913;
			
			// aapt resource value: 0x7f0a00b4
			public const int text_info = 2131361972;
			
			// aapt resource value: 0x7f0a00b2
			public const int text_settings = 2131361970;
			
			// aapt resource value: 0x7f0a00b1
			public const int text_user = 2131361969;
			
			// aapt resource value: 0x7f0a01d9
			public const int timeSeperator = 2131362265;
			
			// aapt resource value: 0x7f0a01e2
			public const int timeSheetsButton = 2131362274;
			
			// aapt resource value: 0x7f0a0078
			public const int time_ValueField = 2131361912;
			
			// aapt resource value: 0x7f0a00d3
			public const int timeheader = 2131362003;
			
			// aapt resource value: 0x7f0a01d8
			public const int timerbar_mainbar = 2131362264;
			
			// aapt resource value: 0x7f0a01dc
			public const int timesheetActivityView = 2131362268;
			
			// aapt resource value: 0x7f0a01dd
			public const int timesheetDayCode = 2131362269;
			
			// aapt resource value: 0x7f0a01de
			public const int timesheetDayTarget = 2131362270;
			
			// aapt resource value: 0x7f0a01df
			public const int timesheetDayUnderOver = 2131362271;
			
			// aapt resource value: 0x7f0a01e0
			public const int timesheetDayWorked = 2131362272;
			
			// aapt resource value: 0x7f0a01e1
			public const int timesheetPeriodPanel = 2131362273;
			
			// aapt resource value: 0x7f0a01e3
			public const int timesheetTotalValue = 2131362275;
			
			// aapt resource value: 0x7f0a01e4
			public const int timesheetWeekEndDate = 2131362276;
			
			// aapt resource value: 0x7f0a01e5
			public const int timesheetWeekEndDay = 2131362277;
			
			// aapt resource value: 0x7f0a01e6
			public const int timesheetWeekStartDate = 2131362278;
			
			// aapt resource value: 0x7f0a01e7
			public const int timesheetWeekStartDay = 2131362279;
			
			// aapt resource value: 0x7f0a01da
			public const int timesheet_info_actionBar_closeCamera = 2131362266;
			
			// aapt resource value: 0x7f0a01db
			public const int timesheet_info_actionBar_doneCamera = 2131362267;
			
			// aapt resource value: 0x7f0a01e8
			public const int title = 2131362280;
			
			// aapt resource value: 0x7f0a01e9
			public const int titleBarButtonLeft = 2131362281;
			
			// aapt resource value: 0x7f0a01ea
			public const int titleBarButtonRight = 2131362282;
			
			// aapt resource value: 0x7f0a01eb
			public const int titleBarText = 2131362283;
			
			// aapt resource value: 0x7f0a000e
			public const int titleLabel = 2131361806;
			
			// aapt resource value: 0x7f0a01ec
			public const int titleWeek = 2131362284;
			
			// aapt resource value: 0x7f0a01ee
			public const int totalHoursText = 2131362286;
			
			// aapt resource value: 0x7f0a01ed
			public const int total_hours = 2131362285;
			
			// aapt resource value: 0x7f0a00dd
			public const int totallabel = 2131362013;
			
			// aapt resource value: 0x7f0a01ef
			public const int totalsButton = 2131362287;
			
			// aapt resource value: 0x7f0a00d6
			public const int totaltime = 2131362006;
			
			// aapt resource value: 0x7f0a01f0
			public const int tvLeft = 2131362288;
			
			// aapt resource value: 0x7f0a01f1
			public const int tvRight = 2131362289;
			
			// aapt resource value: 0x7f0a01f2
			public const int tvTitle = 2131362290;
			
			// aapt resource value: 0x7f0a01f3
			public const int txtFieldName = 2131362291;
			
			// aapt resource value: 0x7f0a01f4
			public const int txtFieldValue = 2131362292;
			
			// aapt resource value: 0x7f0a01f5
			public const int txtPeriodEnd = 2131362293;
			
			// aapt resource value: 0x7f0a01f6
			public const int txtPeriodStart = 2131362294;
			
			// aapt resource value: 0x7f0a00df
			public const int underoverlabel = 2131362015;
			
			// aapt resource value: 0x7f0a00d8
			public const int underovertime = 2131362008;
			
			// aapt resource value: 0x7f0a01f7
			public const int unsubmittedSegment = 2131362295;
			
			// aapt resource value: 0x7f0a01f8
			public const int updateButton = 2131362296;
			
			// aapt resource value: 0x7f0a01f9
			public const int userEmailAddressLayout = 2131362297;
			
			// aapt resource value: 0x7f0a00c8
			public const int userName = 2131361992;
			
			// aapt resource value: 0x7f0a00c7
			public const int userNameLL = 2131361991;
			
			// aapt resource value: 0x7f0a01fa
			public const int userStaffRefLayout = 2131362298;
			
			// aapt resource value: 0x7f0a00bb
			public const int webview = 2131361979;
			
			// aapt resource value: 0x7f0a01fb
			public const int weekRange = 2131362299;
			
			// aapt resource value: 0x7f0a0009
			public const int wide = 2131361801;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			// aapt resource value: 0x7f070000
			public const int google_play_services_version = 2131165184;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f03004a
			public const int ActionBar = 2130903114;
			
			// aapt resource value: 0x7f03004b
			public const int actionbar_back_and_right_buttons = 2130903115;
			
			// aapt resource value: 0x7f03004c
			public const int actionbar_home = 2130903116;
			
			// aapt resource value: 0x7f03004d
			public const int actionbar_table = 2130903117;
			
			// aapt resource value: 0x7f03004e
			public const int actionbar_titlepick = 2130903118;
			
			// aapt resource value: 0x7f03004f
			public const int ActionBarCustom = 2130903119;
			
			// aapt resource value: 0x7f030050
			public const int ActionBarLayout = 2130903120;
			
			// aapt resource value: 0x7f030000
			public const int ActionBarView = 2130903040;
			
			// aapt resource value: 0x7f030051
			public const int AddTimeSheetsLayout = 2130903121;
			
			// aapt resource value: 0x7f030052
			public const int ApproveDayDetailsView = 2130903122;
			
			// aapt resource value: 0x7f030053
			public const int ApproveDayItemRow = 2130903123;
			
			// aapt resource value: 0x7f030054
			public const int ApproveItemRow = 2130903124;
			
			// aapt resource value: 0x7f030055
			public const int ApproveJobDetailsView = 2130903125;
			
			// aapt resource value: 0x7f030001
			public const int ApproveNonTSCItemView = 2130903041;
			
			// aapt resource value: 0x7f030056
			public const int canadian_exp_from_v2_view = 2130903126;
			
			// aapt resource value: 0x7f030057
			public const int canadian_exp_unit_row = 2130903127;
			
			// aapt resource value: 0x7f030058
			public const int canadian_rejection_row = 2130903128;
			
			// aapt resource value: 0x7f030059
			public const int Content_Home = 2130903129;
			
			// aapt resource value: 0x7f03005a
			public const int ctitlebar = 2130903130;
			
			// aapt resource value: 0x7f03005b
			public const int custom_ab = 2130903131;
			
			// aapt resource value: 0x7f03005c
			public const int CustomActionBar = 2130903132;
			
			// aapt resource value: 0x7f03005d
			public const int CustomActionBarLayout = 2130903133;
			
			// aapt resource value: 0x7f03005e
			public const int Custombar = 2130903134;
			
			// aapt resource value: 0x7f030002
			public const int DayApproveNonTSCItemView = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int DayDetailHeaderView = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int DayDetailItemView = 2130903044;
			
			// aapt resource value: 0x7f03005f
			public const int DayDetailLayout = 2130903135;
			
			// aapt resource value: 0x7f030060
			public const int DayDetailListItem = 2130903136;
			
			// aapt resource value: 0x7f030005
			public const int DayDetailView = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int DayTotalItemView = 2130903046;
			
			// aapt resource value: 0x7f030061
			public const int DayTotalRow = 2130903137;
			
			// aapt resource value: 0x7f030062
			public const int DayTotalView = 2130903138;
			
			// aapt resource value: 0x7f030063
			public const int de_cexp_exp_unit_layout = 2130903139;
			
			// aapt resource value: 0x7f030064
			public const int de_cexp_new_entry_form_layout = 2130903140;
			
			// aapt resource value: 0x7f030065
			public const int de_cexp_receipt_row_layout = 2130903141;
			
			// aapt resource value: 0x7f030066
			public const int de_expense_status_reject_layout = 2130903142;
			
			// aapt resource value: 0x7f030067
			public const int de_stg_action_bar_layout = 2130903143;
			
			// aapt resource value: 0x7f030007
			public const int dialog_achievements = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int dialog_boolfieldleft = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int dialog_boolfieldright = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int dialog_boolfieldsubleft = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int dialog_boolfieldsubright = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int dialog_button = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int dialog_datefield = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int dialog_fieldsetlabel = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int dialog_floatimage = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int dialog_html = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int dialog_labelfieldbelow = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int dialog_labelfieldright = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int dialog_multiline_labelfieldbelow = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int dialog_onofffieldright = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int dialog_panel = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int dialog_root = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int dialog_selectlist = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int dialog_selectlistfield = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int dialog_stringfieldlarge = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int dialog_textarea = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int dialog_textfieldbelow = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int dialog_textfieldright = 2130903068;
			
			// aapt resource value: 0x7f030068
			public const int ExceptionForm = 2130903144;
			
			// aapt resource value: 0x7f03001d
			public const int ExceptionView = 2130903069;
			
			// aapt resource value: 0x7f030069
			public const int exp_pickreceipt = 2130903145;
			
			// aapt resource value: 0x7f03006a
			public const int ExpDetailRow = 2130903146;
			
			// aapt resource value: 0x7f03001e
			public const int ExpDetailsItemView = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int ExpDetailsView = 2130903071;
			
			// aapt resource value: 0x7f03006b
			public const int expense_favourites_screen = 2130903147;
			
			// aapt resource value: 0x7f03006c
			public const int expense_location_row = 2130903148;
			
			// aapt resource value: 0x7f03006d
			public const int expense_location_screen = 2130903149;
			
			// aapt resource value: 0x7f03006e
			public const int ExpenseLayout = 2130903150;
			
			// aapt resource value: 0x7f030020
			public const int ExpMultiViewLayout = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int ExpReceiptImageView = 2130903073;
			
			// aapt resource value: 0x7f03006f
			public const int ExpReceiptView = 2130903151;
			
			// aapt resource value: 0x7f030022
			public const int ExpSelectApproverItemView = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int ExpSelectApproverView = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int ExpStatusRejectView = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int ExpTotalItemView = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int ExpTotalView = 2130903078;
			
			// aapt resource value: 0x7f030070
			public const int ExpUnitView = 2130903152;
			
			// aapt resource value: 0x7f030071
			public const int fragment_qrimage = 2130903153;
			
			// aapt resource value: 0x7f030072
			public const int frameExpenseReceiptHeader = 2130903154;
			
			// aapt resource value: 0x7f030073
			public const int frameExpUnit = 2130903155;
			
			// aapt resource value: 0x7f030074
			public const int frameRejectionItem = 2130903156;
			
			// aapt resource value: 0x7f030075
			public const int FrameTitleAndActions = 2130903157;
			
			// aapt resource value: 0x7f030076
			public const int FXExpense_View = 2130903158;
			
			// aapt resource value: 0x7f030027
			public const int GeneralEntryView = 2130903079;
			
			// aapt resource value: 0x7f030077
			public const int HeaderTitles = 2130903159;
			
			// aapt resource value: 0x7f030078
			public const int home_view = 2130903160;
			
			// aapt resource value: 0x7f030028
			public const int HomeDrawerView = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int HomeView = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int item_menu = 2130903082;
			
			// aapt resource value: 0x7f030079
			public const int job_wip_entry_view = 2130903161;
			
			// aapt resource value: 0x7f03002b
			public const int JobDetailFooterView = 2130903083;
			
			// aapt resource value: 0x7f03007a
			public const int JobDetails = 2130903162;
			
			// aapt resource value: 0x7f03002c
			public const int JobDetailsHeaderView = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int JobDetailsItemView = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int JobDetailsView = 2130903086;
			
			// aapt resource value: 0x7f03007b
			public const int JobDetailsViewItem = 2130903163;
			
			// aapt resource value: 0x7f03002f
			public const int JobTotalFooterView = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int JobTotalItemView = 2130903088;
			
			// aapt resource value: 0x7f03007c
			public const int JobTotalsView = 2130903164;
			
			// aapt resource value: 0x7f03007d
			public const int JobTotalsViewItem = 2130903165;
			
			// aapt resource value: 0x7f030031
			public const int JobTotalView = 2130903089;
			
			// aapt resource value: 0x7f03007e
			public const int lineRowLayout = 2130903166;
			
			// aapt resource value: 0x7f03007f
			public const int ListEntryRejectionView = 2130903167;
			
			// aapt resource value: 0x7f030080
			public const int ListEntryView = 2130903168;
			
			// aapt resource value: 0x7f030081
			public const int listPickerRowLayout = 2130903169;
			
			// aapt resource value: 0x7f030082
			public const int listview_exp_details = 2130903170;
			
			// aapt resource value: 0x7f030032
			public const int Main = 2130903090;
			
			// aapt resource value: 0x7f030033
			public const int MapAutocompleteSearchView = 2130903091;
			
			// aapt resource value: 0x7f030034
			public const int MapExpenseView = 2130903092;
			
			// aapt resource value: 0x7f030035
			public const int MapFavouritesView = 2130903093;
			
			// aapt resource value: 0x7f030036
			public const int MapFindLocationsView = 2130903094;
			
			// aapt resource value: 0x7f030037
			public const int MapLocationItemView = 2130903095;
			
			// aapt resource value: 0x7f030083
			public const int maps_findlocations = 2130903171;
			
			// aapt resource value: 0x7f030038
			public const int MTDSettingsView = 2130903096;
			
			// aapt resource value: 0x7f030084
			public const int MyActionbarTop = 2130903172;
			
			// aapt resource value: 0x7f030085
			public const int newentry = 2130903173;
			
			// aapt resource value: 0x7f030086
			public const int NewEntryActionBar = 2130903174;
			
			// aapt resource value: 0x7f030039
			public const int NewEntrySeparatorView = 2130903097;
			
			// aapt resource value: 0x7f03003a
			public const int NewEntrySpinnerView = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int NewEntrySwitchView = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int NewEntryView = 2130903100;
			
			// aapt resource value: 0x7f030087
			public const int progressbutton = 2130903175;
			
			// aapt resource value: 0x7f03003d
			public const int QRImageView = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int QRScanActivityView = 2130903102;
			
			// aapt resource value: 0x7f03003f
			public const int ReceiptFileView = 2130903103;
			
			// aapt resource value: 0x7f030088
			public const int searchDetail = 2130903176;
			
			// aapt resource value: 0x7f030040
			public const int SearchView = 2130903104;
			
			// aapt resource value: 0x7f030089
			public const int SelectApproverList = 2130903177;
			
			// aapt resource value: 0x7f03008a
			public const int SelectApproverView = 2130903178;
			
			// aapt resource value: 0x7f03008b
			public const int SetPreferenceBooleanOptionUserRow = 2130903179;
			
			// aapt resource value: 0x7f03008c
			public const int SetPreferenceTextOptionUserRow = 2130903180;
			
			// aapt resource value: 0x7f03008d
			public const int SetTimesheetControlItems = 2130903181;
			
			// aapt resource value: 0x7f030041
			public const int Setting_MtdTextBelow = 2130903105;
			
			// aapt resource value: 0x7f030042
			public const int Setting_MtdToggle = 2130903106;
			
			// aapt resource value: 0x7f03008e
			public const int settings = 2130903182;
			
			// aapt resource value: 0x7f030043
			public const int StarLoginView = 2130903107;
			
			// aapt resource value: 0x7f03008f
			public const int StarSignIn = 2130903183;
			
			// aapt resource value: 0x7f030090
			public const int switchRowLayout = 2130903184;
			
			// aapt resource value: 0x7f030091
			public const int timesheet_entry_actionbar_header = 2130903185;
			
			// aapt resource value: 0x7f030092
			public const int timesheet_takephoto_actionbar_custom = 2130903186;
			
			// aapt resource value: 0x7f030044
			public const int TimesheetTotalsItemView = 2130903108;
			
			// aapt resource value: 0x7f030045
			public const int TimesheetTotalsView = 2130903109;
			
			// aapt resource value: 0x7f030046
			public const int TimesheetWeekView = 2130903110;
			
			// aapt resource value: 0x7f030093
			public const int TitleBackRight = 2130903187;
			
			// aapt resource value: 0x7f030094
			public const int travelroute_row = 2130903188;
			
			// aapt resource value: 0x7f030047
			public const int WebAuthenticationBroker = 2130903111;
			
			// aapt resource value: 0x7f030048
			public const int zxingscanneractivitylayout = 2130903112;
			
			// aapt resource value: 0x7f030049
			public const int zxingscannerfragmentlayout = 2130903113;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f050001
			public const int ApplicationName = 2131034113;
			
			// aapt resource value: 0x7f050000
			public const int Hello = 2131034112;
			
			// aapt resource value: 0x7f050015
			public const int closeDrawer = 2131034133;
			
			// aapt resource value: 0x7f050002
			public const int common_google_play_services_enable_button = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int common_google_play_services_enable_text = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int common_google_play_services_enable_title = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int common_google_play_services_install_button = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int common_google_play_services_install_text = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int common_google_play_services_install_title = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int common_google_play_services_notification_ticker = 2131034120;
			
			// aapt resource value: 0x7f050012
			public const int common_google_play_services_unknown_issue = 2131034130;
			
			// aapt resource value: 0x7f050009
			public const int common_google_play_services_unsupported_text = 2131034121;
			
			// aapt resource value: 0x7f05000a
			public const int common_google_play_services_update_button = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int common_google_play_services_update_text = 2131034123;
			
			// aapt resource value: 0x7f05000c
			public const int common_google_play_services_update_title = 2131034124;
			
			// aapt resource value: 0x7f05000d
			public const int common_google_play_services_updating_text = 2131034125;
			
			// aapt resource value: 0x7f05000e
			public const int common_google_play_services_wear_update_text = 2131034126;
			
			// aapt resource value: 0x7f05000f
			public const int common_open_on_phone = 2131034127;
			
			// aapt resource value: 0x7f050010
			public const int common_signin_button_text = 2131034128;
			
			// aapt resource value: 0x7f050011
			public const int common_signin_button_text_long = 2131034129;
			
			// aapt resource value: 0x7f050014
			public const int drawer_close = 2131034132;
			
			// aapt resource value: 0x7f050013
			public const int drawer_open = 2131034131;
			
			// aapt resource value: 0x7f050016
			public const int openDrawer = 2131034134;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			// aapt resource value: 0x7f090003
			public const int ActionBarBackground = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int ActionBarLeft = 2131296260;
			
			// aapt resource value: 0x7f090006
			public const int ActionBarRight = 2131296262;
			
			// aapt resource value: 0x7f090005
			public const int ActionBarTitle = 2131296261;
			
			// aapt resource value: 0x7f090007
			public const int DrawerBackground = 2131296263;
			
			// aapt resource value: 0x7f09000a
			public const int SMTextLarge = 2131296266;
			
			// aapt resource value: 0x7f090009
			public const int SMTextMedium = 2131296265;
			
			// aapt resource value: 0x7f090008
			public const int SMTextSmall = 2131296264;
			
			// aapt resource value: 0x7f090002
			public const int ObraVexTheme = 2131296258;
			
			// aapt resource value: 0x7f090001
			public const int ObraVexThemeDefault = 2131296257;
			
			// aapt resource value: 0x7f090000
			public const int Theme_Splash = 2131296256;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7f040000
			public const int preferences = 2130968576;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
		
		public class Styleable {
			
			public static int[] LoadingImageView = new int[] {
					2130771991,
					2130771992,
					2130771993};
			
			// aapt resource value: 2
			public const int LoadingImageView_circleCrop = 2;
			
			// aapt resource value: 1
			public const int LoadingImageView_imageAspectRatio = 1;
			
			// aapt resource value: 0
			public const int LoadingImageView_imageAspectRatioAdjust = 0;
			
			public static int[] MapAttrs = new int[] {
					2130771968,
					2130771969,
					2130771970,
					2130771971,
					2130771972,
					2130771973,
					2130771974,
					2130771975,
					2130771976,
					2130771977,
					2130771978,
					2130771979,
					2130771980,
					2130771981,
					2130771982,
					2130771983,
					2130771984,
					2130771985,
					2130771986,
					2130771987,
					2130771988,
					2130771989,
					2130771990};
			
			// aapt resource value: 16
			public const int MapAttrs_ambientEnabled = 16;
			
			// aapt resource value: 1
			public const int MapAttrs_cameraBearing = 1;
			
			// aapt resource value: 18
			public const int MapAttrs_cameraMaxZoomPreference = 18;
			
			// aapt resource value: 17
			public const int MapAttrs_cameraMinZoomPreference = 17;
			
			// aapt resource value: 2
			public const int MapAttrs_cameraTargetLat = 2;
			
			// aapt resource value: 3
			public const int MapAttrs_cameraTargetLng = 3;
			
			// aapt resource value: 4
			public const int MapAttrs_cameraTilt = 4;
			
			// aapt resource value: 5
			public const int MapAttrs_cameraZoom = 5;
			
			// aapt resource value: 21
			public const int MapAttrs_latLngBoundsNorthEastLatitude = 21;
			
			// aapt resource value: 22
			public const int MapAttrs_latLngBoundsNorthEastLongitude = 22;
			
			// aapt resource value: 19
			public const int MapAttrs_latLngBoundsSouthWestLatitude = 19;
			
			// aapt resource value: 20
			public const int MapAttrs_latLngBoundsSouthWestLongitude = 20;
			
			// aapt resource value: 6
			public const int MapAttrs_liteMode = 6;
			
			// aapt resource value: 0
			public const int MapAttrs_mapType = 0;
			
			// aapt resource value: 7
			public const int MapAttrs_uiCompass = 7;
			
			// aapt resource value: 15
			public const int MapAttrs_uiMapToolbar = 15;
			
			// aapt resource value: 8
			public const int MapAttrs_uiRotateGestures = 8;
			
			// aapt resource value: 9
			public const int MapAttrs_uiScrollGestures = 9;
			
			// aapt resource value: 10
			public const int MapAttrs_uiTiltGestures = 10;
			
			// aapt resource value: 11
			public const int MapAttrs_uiZoomControls = 11;
			
			// aapt resource value: 12
			public const int MapAttrs_uiZoomGestures = 12;
			
			// aapt resource value: 13
			public const int MapAttrs_useViewLifecycle = 13;
			
			// aapt resource value: 14
			public const int MapAttrs_zOrderOnTop = 14;
			
			public static int[] SignInButton = new int[] {
					2130771994,
					2130771995,
					2130771996};
			
			// aapt resource value: 0
			public const int SignInButton_buttonSize = 0;
			
			// aapt resource value: 1
			public const int SignInButton_colorScheme = 1;
			
			// aapt resource value: 2
			public const int SignInButton_scopeUris = 2;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
