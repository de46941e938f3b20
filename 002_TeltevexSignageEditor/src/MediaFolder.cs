/*
 * Keeps one shared media directory in static state and lists or names files relative to it.
 * Setting Directory creates the folder if it is missing. GetList and GetImageList return file
 * names with the directory prefix cut off, and a blank entry in slot 0. GetNewName tries numbered
 * names until one is free. Paths are joined by plain concatenation, so Directory needs a trailing
 * separator.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Teltevex.SignageEditor {
    class MediaFolder {

        private static string MyDirectory = null;
        public static string Directory {
            get { return MyDirectory; }
            set {
                MyDirectory = value;
                // A null or empty value clears the setting without touching the disk.
                if (!string.IsNullOrEmpty(MyDirectory)) { if (!System.IO.Directory.Exists(MyDirectory)) System.IO.Directory.CreateDirectory(MyDirectory); }
            }
        }

        public static string[] GetList() {
            // An unset or missing folder gives a truly empty array, with no leading blank.
            if (string.IsNullOrEmpty(Directory) || !System.IO.Directory.Exists(Directory)) return new string[0];
            string[] files = System.IO.Directory.GetFiles(Directory);
            string[] arr = new string[files.Length + 1];
            // With Directory "C:\m\", the file "C:\m\a.png" becomes "a.png", stored one slot later
            // to leave slot 0 free.
            for (int count = 0; count < files.Length; count++) arr[count + 1] = files[count].Substring(Directory.Length);
            arr[0] = "";
            return arr;
        }

        public static string[] GetImageList() {
            if (string.IsNullOrEmpty(Directory) || !System.IO.Directory.Exists(Directory)) return new string[0];
            string[] files = System.IO.Directory.GetFiles(Directory);
            ArrayList arr = new ArrayList();
            string Ext;
            for (int count = 0; count < files.Length; count++) {
                Ext = System.IO.Path.GetExtension(files[count]);
                // The match is case-sensitive, so "photo.PNG" is left out.
                if (Ext == ".bmp" || Ext == ".png" || Ext == ".gif" || Ext == ".jpg" || Ext == ".jpeg") arr.Add(files[count].Substring(Directory.Length));
            }
            string[] retArr = new string[arr.Count + 1];
            retArr[0] = "";
            for (int count = 0; count < arr.Count; count++) retArr[count + 1] = (string)arr[count];
            return retArr;
        }

        public static string GetNewName(string BaseName, string Ext) {
            int Count = 0;
            string Filename = null;
            // Counting starts at 1: if "clip1.wmv" exists and "clip2.wmv" does not, the result is
            // "clip2.wmv", returned without the directory.
            do {
                Count++;
                Filename=Directory + BaseName + Count + Ext;
            } while (System.IO.File.Exists(Filename));
            return BaseName + Count + Ext;
        }

    }
}
