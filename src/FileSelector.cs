/*
 * Lists one folder of device storage so an mp3 can be picked as a local song. OpenFolder refills
 * the folder, file and title lists, which Up and Pick rely on. Pick registers the chosen file with
 * RemoteFilesData and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FileSelector : MonoBehaviour
{
    public static FileSelector instance;
    public string currentFolder;
    public List<string> folders = new List<string>();
    public List<string> files = new List<string>();
    public List<string> titles = new List<string>();

    void Awake()
    {
        instance = this;
        OpenFolder(Util.GetAndroidExternalStoragePath());
    }

    public void OpenFolder(string path)
    {
        currentFolder = path;
        folders.Clear();
        files.Clear();
        titles.Clear();
        // An unreadable folder still becomes currentFolder with all three lists empty, so Up can
        // still leave it.
        if (!Util.CanReadDirectory(path))
        {
            return;
        }
        foreach (string folder in Directory.GetDirectories(path))
        {
            if (Util.CanReadDirectory(folder))
            {
                folders.Add(folder);
            }
        }
        foreach (string file in Directory.GetFiles(path))
        {
            // The match ignores case, so song.MP3 is listed too.
            if (file.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                files.Add(file);
            }
        }
        folders.Sort(StringComparer.Ordinal);
        files.Sort(StringComparer.Ordinal);
        // Titles are made after sorting, so titles[i] always belongs to files[i].
        foreach (string file in files)
        {
            titles.Add(Util.FileNameToTitle(Path.GetFileName(file)));
        }
    }

    public void Up()
    {
        string parent = Util.GetParentFolder(currentFolder);
        if (parent != null)
        {
            OpenFolder(parent);
        }
    }

    public void Pick(string filePath)
    {
        // AddSongLocal throws on a path already in the list.
        if (!RemoteFilesData.instance.IsLocalSong(filePath))
        {
            Item song = new Item();
            song.path = filePath;
            song.name = Util.FileNameToTitle(Path.GetFileName(filePath));
            // A new local song starts at 100 bpm, version 1 and already open.
            song.bpm = 100;
            song.type = SONGTYPE.OPEN.ToString();
            song.version = 1;
            RemoteFilesData.instance.AddSongLocal(song);
            AnalyticHelper.LocalSongAdd(1);
            if (SongList.instance != null)
            {
                SongList.instance.ShowSongs();
            }
        }
        // The popup closes whether or not the file was added.
        Close();
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
