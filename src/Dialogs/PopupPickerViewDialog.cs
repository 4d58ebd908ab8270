/*
 * A dialog anchored to the bottom of the screen that lists strings under a title and reports the
 * tapped row. The caller builds it with the title and list, subscribes to OnSelect and calls Show.
 * OnCreateView inflates the layout and binds the list. Tapping a row dismisses the dialog first
 * and then raises OnSelect with that row's index.
 */
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupPickerViewDialog : DialogFragment
    {
        #region === СОБЫТИЯ ===

        public delegate void eOnSelect(int index);
        public event eOnSelect OnSelect;

        #endregion

        #region === ПЕРЕМЕННЫЕ ===

        readonly string title;
        /// <summary>
        /// Kept by reference, and the adapter reads it when the view is created, so changes made
        /// before Show appear in the list.
        /// </summary>
        readonly List<string> list;

        #endregion

        #region === КОНСТРУКТОРЫ ===

        public PopupPickerViewDialog(string title, List<string> list)
        {
            this.title = title;
            this.list = list;
        }

        #endregion

        #region === ВЫЗОВ ===

        public void Show(Activity context)
        {
            // Uses the activity's platform FragmentManager with an empty tag.
            base.Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        #endregion

        #region === МЕТОДЫ КЛАССА ===

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.PopupPickerViewDialog, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var lvPicker = view.FindViewById<ListView>(Resource.Id.lvPicker);

            Util.SetTextFont(true, "font1", lblTitle);
            Overload.SetText(lblTitle, title);

            // Each string shows as one text row; positions match indices in list.
            lvPicker.Adapter = new ArrayAdapter<string>(view.Context, Android.Resource.Layout.SimpleListItem1, list);
            lvPicker.ItemClick += (sender, e) =>
            {
                Dismiss();
                // e.Position is the index in list, so tapping the third row gives 2.
                OnSelect?.Invoke(e.Position);
            };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // A window feature must be requested before the dialog gets its content, and
            // base.OnActivityCreated is where DialogFragment sets the content view. That is why
            // this comes first.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            // A transparent window background replaces the default dialog frame, so only the
            // layout's own drawing shows.
            Dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        #endregion
    }
}
