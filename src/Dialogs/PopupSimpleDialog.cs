/*
 * A confirmation dialog with a title, a message, an optional note and up to two buttons. All texts
 * are fixed at construction, and OnCreateView applies fonts and texts to the inflated views. The
 * note shows only when it is not blank, and each button only when its text is not null. Either
 * button dismisses the dialog and then raises OkClick or CancelClick.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupSimpleDialog : DialogFragment
    {
        #region === СОБЫТИЯ ===

        public event Action OkClick;
        public event Action CancelClick;

        #endregion

        #region === ПЕРЕМЕННЫЕ ===

        readonly string title, message, okText, cancelText, note;

        #endregion

        #region === КОНСТРУКТОРЫ ===

        /// <summary>
        /// A null okText hides the OK button. cancelText and note default to null, so the
        /// four-argument form without them gives a single-button dialog with no note.
        /// </summary>
        public PopupSimpleDialog(string title, string message, string okText, string cancelText = null, string note = null)
        {
            this.title = title;
            this.message = message;
            this.okText = okText;
            this.cancelText = cancelText;
            this.note = note;
        }

        #endregion

        #region === ВЫЗОВ ===

        public void Show(Activity context)
        {
            base.Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        #endregion

        #region === МЕТОДЫ КЛАССА ===

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.PopupSimpleDialog, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var lblMessage = view.FindViewById<TextView>(Resource.Id.lblMessage);
            var lblText = view.FindViewById<TextView>(Resource.Id.lblText);
            var btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
            var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);

            // Clips the children to the popup's outline, so rounded corners from its background
            // also cut the content.
            view.FindViewById<LinearLayout>(Resource.Id.vPopup).ClipToOutline = true;
            Util.SetTextFont(true, "font1", lblTitle);
            // The title is bold in "font1"; the other texts use the default sans-serif, not bold.
            Util.SetTextFont(lblMessage, lblText, btnOk, btnCancel);

            Overload.SetText(lblTitle, title);
            Overload.SetText(lblMessage, message);
            Overload.SetText(lblText, note);
            Overload.SetText(btnOk, okText);
            Overload.SetText(btnCancel, cancelText);
            // The note hides when null or whitespace. The buttons check only for null, so an empty
            // button text still shows an empty button. Hidden views are Gone.
            Overload.SetVisible(lblText, UtilShared.IsNotNull(note));
            Overload.SetVisible(btnOk, okText != null);
            Overload.SetVisible(btnCancel, cancelText != null);

            btnOk.Click += (sender, e) =>
            {
                // The dialog is closed before the handler runs.
                Dismiss();
                OkClick?.Invoke();
            };
            btnCancel.Click += (sender, e) =>
            {
                Dismiss();
                CancelClick?.Invoke();
            };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // As in the picker, the feature is requested before base.OnActivityCreated sets the
            // content view.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        #endregion
    }
}
