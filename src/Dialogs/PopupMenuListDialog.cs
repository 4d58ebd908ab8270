/*
 * Bottom-anchored dialog that lists text options as buttons and reports the chosen index through
 * OnButtonClick. The constructors take one item or a list, plus an optional highlighted index.
 * OnCreateView builds a thin divider and a button for each item, appending a cancel entry when
 * ShowCancel is on. A click dismisses the dialog and raises the event only for real items, since
 * the cancel entry carries identity -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupMenuListDialog : DialogFragment
    {
        #region === СОБЫТИЯ ===

        public delegate void eOnButtonClick(int index);
        public event eOnButtonClick OnButtonClick;

        #endregion

        #region === ПЕРЕМЕННЫЕ ===

        string title;
        List<string> menuList;
        int selectIndex;

        // модификации
        public bool ShowCancel { get; set; }

        #endregion

        #region === КОНСТРУКТОРЫ ===

        /// <summary>
        /// Wraps a single item in a new list; ShowCancel starts as true in both constructors.
        /// </summary>
        public PopupMenuListDialog(string title, string menu, int selectIndex = -1)
        {
            this.title = title;

            this.menuList = new List<string> { menu };

            this.selectIndex = selectIndex;

            this.ShowCancel = true;
        }

        /// <summary>
        /// Keeps the caller's list itself, so the cancel entry added in OnCreateView is appended to
        /// that same list.
        /// </summary>
        public PopupMenuListDialog(string title, List<string> menuList, int selectIndex = -1)
        {
            this.title = title;
            this.menuList = menuList;

            this.selectIndex = selectIndex;

            this.ShowCancel = true;
        }

        #endregion

        #region === ВЫЗОВ ===

        public void Show(Activity context)
        {
            // Shows the dialog through a new transaction on the activity's FragmentManager, with
            // an empty tag.
            base.Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        #endregion

        #region === СТАТИЧЕСКИЕ ПРИМОЧКИ ===

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.PopupMenuListDialog, container, false);

            LinearLayout vPopup = view.FindViewById<LinearLayout>(Resource.Id.vPopup);
            TextView lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            LinearLayout vContent = view.FindViewById<LinearLayout>(Resource.Id.vContent);

            LinearLayout vBtn = view.FindViewById<LinearLayout>(Resource.Id.vBtn);
            Button btnNew = view.FindViewById<Button>(Resource.Id.btnNew);
            TextView line = view.FindViewById<TextView>(Resource.Id.line);

            vPopup.ClipToOutline = true;
            Util.SetTextFont(lblTitle);

            Overload.SetText(lblTitle, title);

            // Cancelable follows ShowCancel; the cancel entry is appended only if the list does
            // not already contain it, so recreating the view adds no duplicate.
            Cancelable = ShowCancel;

            if (ShowCancel && !menuList.Any(x => x == "Отмена")) menuList.Add("Отмена");

            for (int i = 0; i < menuList.Count; i++)
            {
                TextView vline = new TextView(view.Context);

                vline.SetBackgroundResource(Resource.Color.shadow);
                vline.Alpha = 0.05f;

                // Each row gets a divider copying the template line's layout and margins, then a
                // button copying btnNew's layout parameters.
                LinearLayout.LayoutParams lineParams = (LinearLayout.LayoutParams)line.LayoutParameters;

                vline.LayoutParameters = new LinearLayout.LayoutParams(lineParams) { LeftMargin = lineParams.LeftMargin, RightMargin = lineParams.RightMargin };
                vline.RequestLayout();

                vContent.AddView(vline);

                Button button = new Button(view.Context);
                // The item at selectIndex is drawn with the font flag set; -1 leaves every item
                // plain.
                Util.SetTextFont(16, selectIndex == i, button);

                button.SetTextColor(ShowCancel && i == menuList.Count - 1 ? AppColor.WarningText : AppColor.Link);

                button.Background = view.Context.Resources.GetDrawable(Resource.Drawable.btngreennoback, null);
                button.Gravity = GravityFlags.Center;
                button.LayoutParameters = new LinearLayout.LayoutParams(btnNew.LayoutParameters);
                button.RequestLayout();
                button.SetSingleLine();
                Overload.SetText(button, menuList[i]);
                // With ShowCancel on, the last button is the cancel entry and gets the warning
                // color and identity -1; every other button carries its list index.
                Overload.SetIdentity(button, (ShowCancel && i == menuList.Count - 1) ? -1 : i);

                button.Click -= btnNew_Click;
                button.Click += btnNew_Click;

                vContent.AddView(button);
            }

            return view;
        }

        void btnNew_Click(object sender, EventArgs e)
        {
            Dismiss();

            // Dismisses first, then reads the index back from the button; a negative value means
            // cancel and raises nothing.
            short index = Convert.ToInt16(Overload.GetIdentity(sender as Button));

            if (index >= 0) OnButtonClick?.Invoke(index);
        }

        #endregion

        #region === МЕТОДЫ КЛАССА ===

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            // Window features must be requested before the dialog's content is set in the base
            // call, so this runs first; the dialog sits at the bottom on a transparent background.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            // The size is set after base.OnStart, once the dialog window is shown, stretching it
            // to full width with height fitted to its content.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        #endregion
    }
}
