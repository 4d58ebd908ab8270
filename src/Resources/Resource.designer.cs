// Hand-kept R class, as classic Xamarin.Android projects kept it (no aapt step here).
namespace DeliveryMobile
{
    public partial class Resource
    {
        public partial class Animation
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class Color
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class Dimension
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class Drawable
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class Id
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class Layout
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class String
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }

        public partial class Style
        {
            // first-commit screens
            // new screens
            // new dialogs and adapters
        }
    }
}
