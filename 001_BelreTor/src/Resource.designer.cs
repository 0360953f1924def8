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
			
			// aapt resource value: 0x7f020001
			public const int Attachment = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int Availability = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int Camera = 2130837507;
			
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
			
			// aapt resource value: 0x7f020026
			public const int NoteIcon = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int NotSelectedIcon = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int OrangeSelector = 2130837544;
			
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
			
			// aapt resource value: 0x7f020032
			public const int TimeSheet = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int Trash = 2130837555;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f0a001e
			public const int Accessory = 2131361822;
			
			// aapt resource value: 0x7f0a00a8
			public const int Address = 2131361960;
			
			// aapt resource value: 0x7f0a00a7
			public const int AllButton = 2131361959;
			
			// aapt resource value: 0x7f0a0064
			public const int ApproveButton = 2131361892;
			
			// aapt resource value: 0x7f0a0011
			public const int ApproveIndicator = 2131361809;
			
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
			
			// aapt resource value: 0x7f0a0046
			public const int ExpDetailsView = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int ExpDetailsViewContent = 2131361863;
			
			// aapt resource value: 0x7f0a005e
			public const int ExpSelectApproverView = 2131361886;
			
			// aapt resource value: 0x7f0a006c
			public const int ExpTotalView = 2131361900;
			
			// aapt resource value: 0x7f0a006b
			public const int ExpTotalViewContent = 2131361899;
			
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
			
			// aapt resource value: 0x7f0a0096
			public const int RoundTrip = 2131361942;
			
			// aapt resource value: 0x7f0a0095
			public const int RoundTripLabel = 2131361941;
			
			// aapt resource value: 0x7f0a0091
			public const int RouteDescView = 2131361937;
			
			// aapt resource value: 0x7f0a0092
			public const int RouteDescription = 2131361938;
			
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
			
			// aapt resource value: 0x7f0a0005
			public const int adjust_height = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int adjust_width = 2131361798;
			
			// aapt resource value: 0x7f0a00e8
			public const int agentWebView = 2131362024;
			
			// aapt resource value: 0x7f0a000a
			public const int auto = 2131361802;
			
			// aapt resource value: 0x7f0a000d
			public const int backLabel = 2131361805;
			
			// aapt resource value: 0x7f0a005a
			public const int btnAttachment = 2131361882;
			
			// aapt resource value: 0x7f0a0083
			public const int btnAvailability = 2131361923;
			
			// aapt resource value: 0x7f0a0058
			public const int btnCamera = 2131361880;
			
			// aapt resource value: 0x7f0a0084
			public const int btnExpenses = 2131361924;
			
			// aapt resource value: 0x7f0a0082
			public const int btnLeaveRequests = 2131361922;
			
			// aapt resource value: 0x7f0a0057
			public const int btnSearch = 2131361879;
			
			// aapt resource value: 0x7f0a0081
			public const int btnTimesheet = 2131361921;
			
			// aapt resource value: 0x7f0a0059
			public const int btnTrash = 2131361881;
			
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
			
			// aapt resource value: 0x7f0a00db
			public const int chglabel = 2131362011;
			
			// aapt resource value: 0x7f0a00d4
			public const int chgtime = 2131362004;
			
			// aapt resource value: 0x7f0a00ce
			public const int confirmPassword = 2131361998;
			
			// aapt resource value: 0x7f0a00cd
			public const int confirmPasswordLL = 2131361997;
			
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
			
			// aapt resource value: 0x7f0a0075
			public const int date_ValueField = 2131361909;
			
			// aapt resource value: 0x7f0a007a
			public const int decimal_ValueField = 2131361914;
			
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
			
			// aapt resource value: 0x7f0a007d
			public const int drawer_layout = 2131361917;
			
			// aapt resource value: 0x7f0a00c4
			public const int emailName = 2131361988;
			
			// aapt resource value: 0x7f0a00c3
			public const int emailNameLL = 2131361987;
			
			// aapt resource value: 0x7f0a00c6
			public const int emailPassword = 2131361990;
			
			// aapt resource value: 0x7f0a00c5
			public const int emailPasswordLL = 2131361989;
			
			// aapt resource value: 0x7f0a003e
			public const int entireView = 2131361854;
			
			// aapt resource value: 0x7f0a004f
			public const int frameLayout1 = 2131361871;
			
			// aapt resource value: 0x7f0a0051
			public const int frameLayout2 = 2131361873;
			
			// aapt resource value: 0x7f0a001b
			public const int frameTOP = 2131361819;
			
			// aapt resource value: 0x7f0a007c
			public const int hhmm_ValueField = 2131361916;
			
			// aapt resource value: 0x7f0a0000
			public const int hybrid = 2131361792;
			
			// aapt resource value: 0x7f0a0007
			public const int icon_only = 2131361799;
			
			// aapt resource value: 0x7f0a00b3
			public const int imageBarcode = 2131361971;
			
			// aapt resource value: 0x7f0a006e
			public const int imageView1 = 2131361902;
			
			// aapt resource value: 0x7f0a007b
			public const int integer_ValueField = 2131361915;
			
			// aapt resource value: 0x7f0a0041
			public const int layoutBODY = 2131361857;
			
			// aapt resource value: 0x7f0a0042
			public const int layoutBODYDetail = 2131361858;
			
			// aapt resource value: 0x7f0a003f
			public const int layoutTOP = 2131361855;
			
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
			
			// aapt resource value: 0x7f0a0055
			public const int ll_frame1 = 2131361877;
			
			// aapt resource value: 0x7f0a0066
			public const int ll_frame2 = 2131361894;
			
			// aapt resource value: 0x7f0a00de
			public const int minlabel = 2131362014;
			
			// aapt resource value: 0x7f0a00d7
			public const int mintime = 2131362007;
			
			// aapt resource value: 0x7f0a00a9
			public const int mtdview = 2131361961;
			
			// aapt resource value: 0x7f0a00dc
			public const int nonchglabel = 2131362012;
			
			// aapt resource value: 0x7f0a00d5
			public const int nonchgtime = 2131362005;
			
			// aapt resource value: 0x7f0a0001
			public const int none = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int normal = 2131361794;
			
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
			
			// aapt resource value: 0x7f0a00cc
			public const int regPassword = 2131361996;
			
			// aapt resource value: 0x7f0a00cb
			public const int regPasswordLL = 2131361995;
			
			// aapt resource value: 0x7f0a0025
			public const int relativeLayout1 = 2131361829;
			
			// aapt resource value: 0x7f0a0026
			public const int relativeLayout2 = 2131361830;
			
			// aapt resource value: 0x7f0a00e1
			public const int relativeLayout3 = 2131362017;
			
			// aapt resource value: 0x7f0a0024
			public const int relativelayout2 = 2131361828;
			
			// aapt resource value: 0x7f0a000f
			public const int rightLabel = 2131361807;
			
			// aapt resource value: 0x7f0a0052
			public const int rightPane = 2131361874;
			
			// aapt resource value: 0x7f0a0003
			public const int satellite = 2131361795;
			
			// aapt resource value: 0x7f0a00e2
			public const int scrollView1 = 2131362018;
			
			// aapt resource value: 0x7f0a0060
			public const int searchBar = 2131361888;
			
			// aapt resource value: 0x7f0a00be
			public const int searchBar2 = 2131361982;
			
			// aapt resource value: 0x7f0a0077
			public const int search_ValueField = 2131361911;
			
			// aapt resource value: 0x7f0a00aa
			public const int separator = 2131361962;
			
			// aapt resource value: 0x7f0a00d0
			public const int signInButton = 2131362000;
			
			// aapt resource value: 0x7f0a00cf
			public const int signInButtonLL = 2131361999;
			
			// aapt resource value: 0x7f0a0008
			public const int standard = 2131361800;
			
			// aapt resource value: 0x7f0a0004
			public const int terrain = 2131361796;
			
			// aapt resource value: 0x7f0a00da
			public const int textView1 = 2131362010;
			
			// aapt resource value: 0x7f0a0079
			public const int text_ValueField = 2131361913;
			
			// aapt resource value: 0x7f0a00b4
			public const int text_info = 2131361972;
			
			// aapt resource value: 0x7f0a00b2
			public const int text_settings = 2131361970;
			
			// aapt resource value: 0x7f0a00b1
			public const int text_user = 2131361969;
			
			// aapt resource value: 0x7f0a0078
			public const int time_ValueField = 2131361912;
			
			// aapt resource value: 0x7f0a00d3
			public const int timeheader = 2131362003;
			
			// aapt resource value: 0x7f0a000e
			public const int titleLabel = 2131361806;
			
			// aapt resource value: 0x7f0a00dd
			public const int totallabel = 2131362013;
			
			// aapt resource value: 0x7f0a00d6
			public const int totaltime = 2131362006;
			
			// aapt resource value: 0x7f0a00df
			public const int underoverlabel = 2131362015;
			
			// aapt resource value: 0x7f0a00d8
			public const int underovertime = 2131362008;
			
			// aapt resource value: 0x7f0a00c8
			public const int userName = 2131361992;
			
			// aapt resource value: 0x7f0a00c7
			public const int userNameLL = 2131361991;
			
			// aapt resource value: 0x7f0a00bb
			public const int webview = 2131361979;
			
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
			
			// aapt resource value: 0x7f030000
			public const int ActionBarView = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int ApproveNonTSCItemView = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int DayApproveNonTSCItemView = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int DayDetailHeaderView = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int DayDetailItemView = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int DayDetailView = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int DayTotalItemView = 2130903046;
			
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
			
			// aapt resource value: 0x7f03001d
			public const int ExceptionView = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int ExpDetailsItemView = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int ExpDetailsView = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int ExpMultiViewLayout = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int ExpReceiptImageView = 2130903073;
			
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
			
			// aapt resource value: 0x7f030027
			public const int GeneralEntryView = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int HomeDrawerView = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int HomeView = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int item_menu = 2130903082;
			
			// aapt resource value: 0x7f03002b
			public const int JobDetailFooterView = 2130903083;
			
			// aapt resource value: 0x7f03002c
			public const int JobDetailsHeaderView = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int JobDetailsItemView = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int JobDetailsView = 2130903086;
			
			// aapt resource value: 0x7f03002f
			public const int JobTotalFooterView = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int JobTotalItemView = 2130903088;
			
			// aapt resource value: 0x7f030031
			public const int JobTotalView = 2130903089;
			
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
			
			// aapt resource value: 0x7f030038
			public const int MTDSettingsView = 2130903096;
			
			// aapt resource value: 0x7f030039
			public const int NewEntrySeparatorView = 2130903097;
			
			// aapt resource value: 0x7f03003a
			public const int NewEntrySpinnerView = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int NewEntrySwitchView = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int NewEntryView = 2130903100;
			
			// aapt resource value: 0x7f03003d
			public const int QRImageView = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int QRScanActivityView = 2130903102;
			
			// aapt resource value: 0x7f03003f
			public const int ReceiptFileView = 2130903103;
			
			// aapt resource value: 0x7f030040
			public const int SearchView = 2130903104;
			
			// aapt resource value: 0x7f030041
			public const int Setting_MtdTextBelow = 2130903105;
			
			// aapt resource value: 0x7f030042
			public const int Setting_MtdToggle = 2130903106;
			
			// aapt resource value: 0x7f030043
			public const int StarLoginView = 2130903107;
			
			// aapt resource value: 0x7f030044
			public const int TimesheetTotalsItemView = 2130903108;
			
			// aapt resource value: 0x7f030045
			public const int TimesheetTotalsView = 2130903109;
			
			// aapt resource value: 0x7f030046
			public const int TimesheetWeekView = 2130903110;
			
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
