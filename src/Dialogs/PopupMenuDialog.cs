/*
 * Shows a bottom-anchored, full-width menu dialog with edit, remove, clear and cancel buttons. The
 * edit and clear rows are visible only if OnEdit or OnClear has a subscriber when the view is
 * created, so handlers must be attached before the dialog is shown. Each action button dismisses
 * the dialog first and then raises its event, and cancel only dismisses. The dialog window is set
 * up in OnActivityCreated (no title, bottom gravity, transparent background, closes on an outside
 * touch) and resized in OnStart.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupMenuDialog : DialogFragment
    {
        string title;
        string btnOkText;
        public delegate void eOnEdit();
        public event eOnEdit OnEdit;
        public delegate void eOnRemove();
        public event eOnRemove OnRemove;
        public delegate void eOnClear();
        public event eOnClear OnClear;

        /// <summary>
        /// btnOkText becomes the label of the clear button; the title fills lblTitle.
        /// </summary>
        public PopupMenuDialog(string title, string btnOkText = "Удалить все")
        {
            this.title = title;
            this.btnOkText = btnOkText;
        }

        /// <summary>
        /// Shows the dialog through the activity's fragment manager with an empty tag.
        /// </summary>
        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.dialog_popup_menu, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var layoutEdit = view.FindViewById<LinearLayout>(Resource.Id.Layout);
            var btnEdit = view.FindViewById<Button>(Resource.Id.btnEdit);
            var layoutRemove = view.FindViewById<TextView>(Resource.Id.layoutRemove);
            var btnRemove = view.FindViewById<Button>(Resource.Id.btnRemove);
            var btnClear = view.FindViewById<Button>(Resource.Id.btnClear);

            var layoutClear = view.FindViewById<TextView>(Resource.Id.layoutClear);
            var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);

            layoutEdit.ClipToOutline = true;

            btnEdit.Text = "Изменить";
            btnRemove.Text = "Удалить";
            btnClear.Text = btnOkText;
            btnCancel.Text = "Отмена";

            // This check happens once, while the view is built, so a handler added later does not
            // reveal these controls. layoutRemove and btnEdit are shown or hidden together.
            if (OnEdit != null)
            {
                layoutRemove.Visibility = ViewStates.Visible;
                btnEdit.Visibility = ViewStates.Visible;
            }
            else
            {
                layoutRemove.Visibility = ViewStates.Gone;
                btnEdit.Visibility = ViewStates.Gone;
            }

            // The clear button and its row appear only when something listens to OnClear.
            if (OnClear != null)
            {
                layoutClear.Visibility = ViewStates.Visible;
                btnClear.Visibility = ViewStates.Visible;
            }
            else
            {
                layoutClear.Visibility = ViewStates.Gone;
                btnClear.Visibility = ViewStates.Gone;
            }

            Util.SetTextFont(btnCancel, lblTitle, btnEdit, btnRemove, btnClear);

            lblTitle.Text = title;

            // The dialog is dismissed before OnEdit runs, so the handler runs with the dialog
            // already closing.
            btnEdit.Click += (sender, e) =>
            {
                Dismiss();
                if (OnEdit != null)
                    OnEdit();
            };

            // The remove button has no visibility check here; a tap with no OnRemove subscriber
            // just closes the dialog.
            btnRemove.Click += (sender, e) =>
            {
                Dismiss();
                if (OnRemove != null)
                    OnRemove();
            };

            btnClear.Click += (sender, e) =>
            {
                Dismiss();
                if (OnClear != null)
                    OnClear();
            };

            btnCancel.Click += (sender, e) =>
            {
                Dismiss();
            };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Runs before base.OnActivityCreated, which sets the dialog's content, because
            // RequestFeature must come before the content is set.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Applied after base.OnStart has shown the dialog, so the full width and content
            // height take effect on the visible window.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
