/*
 * Builds the root of the menu tab. It shows a button for action products only when some group is
 * flagged as an action list, and one full-width card for each remaining group. Tapping a card
 * pushes ProductListForm as a child activity, with the group serialized into the intent. Cards are
 * kept by group id so that AppDelegate's image events can reload the matching picture. The event
 * subscription made in OnCreate is removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace DeliveryMobile
{
    [Activity(Label = "Меню", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GroupListActivityGroup : ChildActivityGroup
    {
        #region Fields

        /// <summary>
        /// Maps group id to card. It is filled in OnCreate, and UpdateImage looks cards up here.
        /// </summary>
        private readonly Dictionary<Guid, GroupListCell> cellList = new Dictionary<Guid, GroupListCell>();

        #endregion
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetRootView(Resource.Layout.GroupListActivityGroup);

            var groupList = DatabaseHelper.GetGroupList();
            var btnAction = vRoot.FindViewById<Button>(Resource.Id.btnAction);
            btnAction.SetVisible(groupList.Any(g => g.IsActionList));
            btnAction.SetAlphaOnClick(() => StartChildActivity(nameof(ProductListForm), new Intent(this, typeof(ProductListForm))));

            // карточки групп во всю ширину экрана
            var metrics = Resources.DisplayMetrics;
            // The margin is 16 dp in pixels, and each card is the screen width minus both margins,
            // with a height of half that. Example: a 1080 px screen at density 3 gives a margin of
            // 48, a width of 984 and a height of 492.
            int margin = (int)(16 * metrics.Density), width = metrics.WidthPixels - 2 * margin;
            var vContent = vRoot.FindViewById<LinearLayout>(Resource.Id.vContent);
            foreach (var group in groupList.Where(g => !g.IsActionList))
            {
                var cell = new GroupListCell(this);
                cell.UpdateCell(group, width, width / 2, margin, margin);
                cell.OnItemClick += id => StartChildActivity(nameof(ProductListForm),
                    new Intent(this, typeof(ProductListForm)).PutExtra("paramGroup", UtilShared.Serialized(group)));
                vContent.AddView(cell);
                cellList[group.Id] = cell;
            }

            // Sender is static and lives as long as the application, so this handler must be
            // detached in OnDestroy.
            AppDelegate.Sender.OnUpdateImage += UpdateImage;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AppDelegate.Sender.OnUpdateImage -= UpdateImage;
        }

        private void UpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            // The reload is posted to the UI thread. Images of other kinds are ignored, as are ids
            // without a card, such as action-list groups.
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Group && cellList.TryGetValue(id, out var cell))
                RunOnUiThread(() => cell.ReloadImage(fileName));
        }

        #endregion
    }
}
