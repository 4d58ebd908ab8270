// Stand-in for the Firebase Messaging / Play services Tasks bindings (Firebase.Messaging, Android.Gms.*) and for
// Square.Picasso: the token lives in the device's data dir; Picasso loads files as Bitmaps of the requested size.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Graphics;
using Android.Widget;

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal Java.Lang.Object Result;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        /// <summary>
        /// Completes at once with the stored result, while awaiting a real Play services task waits
        /// for it to finish.
        /// </summary>
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => System.Threading.Tasks.Task.FromResult(task.Result).GetAwaiter();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task { Result = Rt.Token() };
        public Android.Gms.Tasks.Task SubscribeToTopic(string topic) { Rt.Topic(topic, true); return new Android.Gms.Tasks.Task(); }
        public Android.Gms.Tasks.Task UnsubscribeFromTopic(string topic) { Rt.Topic(topic, false); return new Android.Gms.Tasks.Task(); }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        internal RemoteMessage(IDictionary<string, string> data, Notification notification) { Data = data; this.notification = notification; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
            public string Tag { get; internal set; }
            public string Icon { get; internal set; }
            public string Sound { get; internal set; }
        }
    }
}

namespace Square.Picasso
{
    public interface ITransformation
    {
        Bitmap Transform(Bitmap source);
        string Key { get; }
    }

    public class Picasso : Java.Lang.Object
    {
        /// <summary>
        /// Gives a new instance on each call; Picasso returns one shared instance.
        /// </summary>
        public static Picasso Get() => new Picasso();
        public RequestCreator Load(Java.IO.File file) => new RequestCreator(file.Path);
    }

    // Delivered on the UI thread after the current work, as Picasso does for a load that is not in memory.
    public class RequestCreator : Java.Lang.Object
    {
        readonly string path;
        int width, height;
        readonly List<ITransformation> transforms = new List<ITransformation>();
        internal RequestCreator(string path) { this.path = path; }
        /// <summary>
        /// Does nothing here; Picasso crops the image to the resize bounds.
        /// </summary>
        public RequestCreator CenterCrop() => this;
        public RequestCreator Resize(int targetWidth, int targetHeight) { width = targetWidth; height = targetHeight; return this; }
        public RequestCreator Transform(ITransformation transformation) { transforms.Add(transformation); return this; }
        public void Into(ImageView target) => Into(target, null, null);

        public void Into(ImageView target, Action onSuccess, Action<Java.Lang.Exception> onError) => Rt.Post(() =>
        {
            var bitmap = BitmapFactory.DecodeFile(path);
            if (bitmap == null) { onError?.Invoke(new Java.Lang.Exception("Failed to decode stream: " + path)); return; }
            // Replaces the decoded image with an empty bitmap of the resize size, where Picasso
            // scales the image itself.
            if (width > 0) bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            foreach (var t in transforms) bitmap = t.Transform(bitmap);
            target.SetImageBitmap(bitmap);
            onSuccess?.Invoke();
        });
    }
}
