// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaObject/AndroidJavaClass): the asset, MediaPlayer and SoundPool calls AudioPlayer makes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected string className;
        string path;
        long offset, length;
        int durationMs;
        Dictionary<int, string> sounds;
        int nextId;

        /// <summary>
        /// The constructor arguments are ignored in this stub; Unity passes them to the Java
        /// constructor of the named class.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, args));
        }

        /// <summary>
        /// Dispose does nothing in this stub; Unity's releases the reference to the Java object.
        /// </summary>
        public void Dispose()
        {
        }

        protected static T Convert<T>(object value)
        {
            if (value is T t)
            {
                return t;
            }
            return (T)System.Convert.ChangeType(value, typeof(T));
        }

        object Invoke(string method, object[] args)
        {
            switch (className + "." + method)
            {
                case "android.app.Activity.getAssets":
                    return new AndroidJavaObject("android.content.res.AssetManager");
                case "android.content.res.AssetManager.openFd":
                    string file = Path.Combine(Application.dataPath, "assets", (string)args[0]);
                    if (!File.Exists(file))
                    {
                        throw new FileNotFoundException(args[0] + " is not in the APK's assets", file);
                    }
                    return new AndroidJavaObject("android.content.res.AssetFileDescriptor") { path = file, length = new FileInfo(file).Length };
                case "android.content.res.AssetFileDescriptor.getStartOffset":
                    return offset;
                case "android.content.res.AssetFileDescriptor.getLength":
                    return length;
                case "android.content.res.AssetFileDescriptor.getFileDescriptor":
                    return new AndroidJavaObject("java.io.FileDescriptor") { path = path };
                case "android.media.MediaPlayer.reset":
                case "android.media.MediaPlayer.release":
                    path = null;
                    durationMs = 0;
                    return null;
                case "android.media.MediaPlayer.setDataSource":
                    path = ((AndroidJavaObject)args[0]).path;
                    offset = Convert<long>(args[1]);
                    length = Convert<long>(args[2]);
                    return null;
                case "android.media.MediaPlayer.prepare":
                    durationMs = (int)(Mp3Seconds(path, offset, length) * 1000);
                    return null;
                case "android.media.MediaPlayer.getDuration":
                    return durationMs;
                case "android.media.SoundPool.load":
                    sounds ??= new Dictionary<int, string>();
                    sounds[++nextId] = ((AndroidJavaObject)args[0]).path;
                    return nextId;
                case "android.media.SoundPool.play":
                    return sounds != null && sounds.ContainsKey(Convert<int>(args[0])) ? ++nextId : 0;
                case "android.media.SoundPool.release":
                    sounds = null;
                    return null;
                case "android.content.res.AssetFileDescriptor.close":
                case "android.media.SoundPool.stop":
                case "android.media.SoundPool.autoPause":
                case "android.media.SoundPool.autoResume":
                    return null;
            }
            // Any call not listed throws NotSupportedException in this stub, where Unity calls the
            // Java method of that name.
            throw new NotSupportedException(className + "." + method);
        }

        static double Mp3Seconds(string file, long offset, long length)
        {
            byte[] data = new byte[length];
            using (FileStream fs = File.OpenRead(file))
            {
                fs.Position = offset;
                fs.ReadExactly(data);
            }
            try
            {
                return new NLayer.MpegFile(new MemoryStream(data)).Duration.TotalSeconds;
            }
            catch (Exception e)
            {
                throw new IOException("Prepare failed: " + file + " is not a playable mp3", e);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                return Convert<T>(new AndroidJavaObject("android.app.Activity"));
            }
            // Only UnityPlayer.currentActivity can be read in this stub; Unity reads any static
            // Java field.
            throw new NotSupportedException(className + "." + fieldName);
        }
    }
}
