/*
 * Lists the current region's terminals that allow booking, one button each. Tapping a button
 * returns that terminal serialized in the paramTerminal extra with an Ok result and closes the
 * form. An empty-list label appears when no terminal remains.
 */
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace DeliveryMobile
{
    [Activity(Label = "Рестораны", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TerminalListForm : Activity
    {
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TerminalListForm);
            Util.UtilContext = this;

            var lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            Util.SetTextFont("font1", 16, true, lblTitle);
            Overload.SetText(lblTitle, UtilShared.ToUpper("Выберите ресторан", true));
            FindViewById<ImageButton>(Resource.Id.btnClose).Click += (sender, e) => Finish();

            // рестораны региона, принимающие бронь
            var terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region, System.Guid.Empty)?.Where(t => !t.IsBookProhibited).ToList();
            var vContent = FindViewById<LinearLayout>(Resource.Id.vContent);
            foreach (var terminal in terminalList ?? Enumerable.Empty<DeliveryTerminal>())
            {
                var btnTerminal = new Button(this);
                // Shows the name alone when there is no address, otherwise "name, address".
                Overload.SetText(btnTerminal, UtilShared.IsNull(terminal.Address) ? terminal.Name : string.Format("{0}, {1}", terminal.Name, terminal.Address));
                Util.SetTextFont(15, btnTerminal);
                btnTerminal.SetAlphaOnClick(() =>
                {
                    SetResult(Result.Ok, new Intent().PutExtra("paramTerminal", UtilShared.Serialized(terminal)));
                    Finish();
                });
                vContent.AddView(btnTerminal);
            }
            Overload.SetVisible(FindViewById<TextView>(Resource.Id.lblEmptyList), terminalList == null || terminalList.Count == 0);
        }

        #endregion
    }
}
