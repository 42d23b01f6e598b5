#pragma warning disable 1591

namespace TouchPoint.Droid {
	
	
	public partial class Resource {

		public partial class Styleable {

			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Styleable() {
			}
		}

		public class Drawable {

			// aapt resource value: 0x7f080000
			public const int message_icon = 2131230720;

			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable() {
			}
		}

		public class Raw {

			// aapt resource value: 0x7f0f0000
			public const int alert = 2131689472;

			// aapt resource value: 0x7f0f0001
			public const int appointment = 2131689473;

			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Raw() {
			}
		}

		public class Xml {

			// aapt resource value: 0x7f110000
			public const int xamarin_essentials_fileprovider_file_paths = 2131820544;

			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml() {
			}
		}

		}
}
#pragma warning restore 1591
