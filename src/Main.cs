/*
 * Loads a 3D model archive identified by a code and shows it. The code, typed in the code panel or
 * taken after '=' in an Android launch URL, is appended to ArchiveUrl as "<code>.zip".
 * DownloadArchive fetches that archive into a work folder under persistentDataPath. UnzipArchive
 * then extracts its entries, records the .obj and .mtl paths, and runs CompareIntegrityTest and
 * LoadObj in that order. LoadObj hands the paths to ObjReader, deletes the work folder and swaps
 * the loading panel for navigation and the chosen view. A failed download restores ArchiveUrl to
 * its base and reopens the code panel.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
    
/// <summary>
/// The goal of this script is to:
/// - dowload a model render archive from a server
/// - create a mesh from this comptressed file and displays it
/// - ask for a code to launch archive download if no launch URL is given
/// </summary>
public class Main : MonoBehaviour 
{    
    public GameObject CodeUi;
    public UIInput CodeInput;
    public UILabel CodeLabel;
    public GameObject NavigationUi;
    public GameObject TdNavigationTutorial;
    public GameObject LoadingUi;
    public UISlider LoadingProgressBar;
    public UISprite LoadingProgressBarForeground;
    public UILabel LoadingStepLabel;

    public GameObject PerspectiveCamera;
    public GameObject FirstPersonController;
    public GameObject FirstPersonControllerTouch;

    public Material StandardMaterial;
    public Material TransparentMaterial;

    /// <summary>
    /// Keeps LoadingSpinner looping; it is set and cleared by LoadObj around the model conversion.
    /// </summary>
    private bool _isSpinnerOn;

    public bool IsStartingWithPerspectiveView = true;

    private string PostUrl = string.Empty;
    
    /// <summary>
    /// Base folder of the archives; the code handlers append "&lt;code&gt;.zip" to it in place, and
    /// a download error cuts it back to the last '/'.
    /// </summary>
    public string ArchiveUrl = "http://files.example/3dscmobileplayer/";
    private string _code = string.Empty;
    private string _workingPath = string.Empty; 
    /// <summary>
    /// Set by UnzipArchive to the last .obj and .mtl entries lying inside the work directory, and
    /// read by LoadObj; each stays empty when no such entry was found.
    /// </summary>
    private string _objPath = string.Empty;
    private string _mtlPath = string.Empty;

	#region Inherited from 'MonoBehavour'
	
    private void Start() 
    {
        // The work folder is wiped and recreated on each start so Archive.zip and its entries go
        // into an empty folder.
        _workingPath = Application.persistentDataPath + "/work";
        if (Directory.Exists(_workingPath))
        {
            Directory.Delete(_workingPath, true);
        }
        Directory.CreateDirectory(_workingPath);
        
        SetActivePerspectiveCamera(false);
        SetActiveFirstPersonController(false);

        // custom URL scheme
        string url = CustomUrlSchemeAndroid.GetLaunchedUrl();
        // The code is the text between the first and second '=', e.g. "...?code=ABC" gives "ABC"
        // and ArchiveUrl then ends in "/ABC.zip"; no length check is made here.
        if (!string.IsNullOrEmpty(url) && url.Contains("="))
        {
            SfDebug.Log("PlayerPrefs > URL" + url);
            string[] splitUrl = url.Split('=');
            var code = splitUrl[1];
            if (!ArchiveUrl.EndsWith("/"))
            {
                ArchiveUrl += "/";
            }
            ArchiveUrl += (code + ".zip");
            
            SetActiveCodeUi(false);
            SetActiveLoadingUi(true);
            SetActiveNavigationUi(false);

            StartCoroutine(DownloadArchive());
        }
        else
        {
            // Without a launch code, the user has to type one in the code panel.
            LoadingUi.SetActive(false);
            SetActiveCodeUi(true);
            SetActiveNavigationUi(false);
        }
    }
    #endregion Inherited from 'MonoBehavour'

    #region UI Methods
    private void SetActiveCodeUi(bool hasToBeActivated)
    {
        CodeUi.SetActive(hasToBeActivated);
    }

    private void SetActiveNavigationUi(bool hasToBeActivated)
    {
        NavigationUi.SetActive(hasToBeActivated);
    }

    private void SetActiveLoadingUi(bool hasToBeActivated)
    {
        LoadingUi.SetActive(hasToBeActivated);
    }

    private void SetActivePerspectiveCamera(bool hasToBeActivated)
    {
        TdNavigationTutorial.SetActive(hasToBeActivated);
        PerspectiveCamera.SetActive(hasToBeActivated);
    }

    /// <summary>
    /// Only the touch controller is toggled; FirstPersonController is left as it is.
    /// </summary>
    private void SetActiveFirstPersonController(bool hasToBeActivated)
    {
        FirstPersonControllerTouch.SetActive(hasToBeActivated);
    }
    #endregion UI Methods

    private void CleanWorkingDirectory()
    {
        if (Directory.Exists(_workingPath))
        {
            Directory.Delete(_workingPath, true);
        }
    }

    /// <summary>
    /// Both paths are made absolute, which resolves "..", and lose trailing separators; a path is
    /// inside when it equals the base or starts with the base plus a separator. With base
    /// "/data/work", "/data/work/a/b.obj" passes while "/data/workshop/b.obj" and "/data/work/../x"
    /// fail. The comparison is ordinal, so it is case-sensitive.
    /// </summary>
    private bool IsInsideWorkingPath(string path)
    {
        string basePath = Path.GetFullPath(_workingPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return fullPath == basePath || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }
    #region Rendered material files related methods
    IEnumerator DownloadArchive()
    {
        SfDebug.Log("Download started");

        LoadingStepLabel.text = "Downloading";
        WWW archiveWww = new WWW(ArchiveUrl);
        while (!archiveWww.isDone)
        {
            SfDebug.Log("Downloading... " + (archiveWww.progress * 100).ToString("f0") + "%");
            LoadingProgressBar.value = archiveWww.progress;
            yield return 0;
        }
        if (archiveWww.error != null)
        {
            SfDebug.LogError("WWW Error: " + archiveWww.error);
            // Cuts "<code>.zip" off, e.g. ".../ABC.zip" becomes ".../", so the next code is
            // appended to the base folder rather than to the failed file name.
            ArchiveUrl = ArchiveUrl.Substring(0, ArchiveUrl.LastIndexOf('/') + 1);

            // invalid code
            SetActiveCodeUi(true);
            SetActiveLoadingUi(false);
            WrongCode();
        }
        else
        {
            SfDebug.Log("Download ended");

            // save zip
            string zipName = _workingPath + "/Archive.zip";
            File.WriteAllBytes(zipName, archiveWww.bytes);

            SfDebug.Log("Dowloaded at " + zipName);

            // unzip to load .obj and .mtl filepaths
            StartCoroutine(UnzipArchive(zipName));
        }
    }
    
    IEnumerator UnzipArchive(string zipName)
    {
        int progress = 0;

        using ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipName));
        LoadingStepLabel.text = "Unzipping";
        ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
        // Sum of the compressed sizes of the processed entries divided by the archive length on
        // disk, used as the unzip progress fraction.
        float unzippedShare = 0f;
        while ((theEntry = s.GetNextEntry()) != null)
        {
            if (theEntry.IsDirectory)
            {
                string entryDirectory = Path.Combine(_workingPath, theEntry.Name);
                if (IsInsideWorkingPath(entryDirectory))
                {
                    Directory.CreateDirectory(entryDirectory);
                }
                continue;
            }

            // If the archive holds several .obj or .mtl files, the last one read wins.
            if (theEntry.Name.ToLower().EndsWith(".obj"))
            {
                string objPath = _workingPath + "/" + theEntry.Name;
                if (IsInsideWorkingPath(objPath))
                {
                    _objPath = objPath;
                    SfDebug.Log(".OBJ path: " + _objPath);
                }
            }
            else if (theEntry.Name.ToLower().EndsWith(".mtl"))
            {
                string mtlPath = _workingPath + "/" + theEntry.Name;
                if (IsInsideWorkingPath(mtlPath))
                {
                    _mtlPath = mtlPath;
                    SfDebug.Log(".MTL path: " + _mtlPath);
                }
            }
             
            string directoryName = Path.GetDirectoryName(theEntry.Name);
            string fileName = Path.GetFileName(theEntry.Name);

            // Progress is taken before the current entry is added, so it shows the share of
            // earlier entries: with a 1000-byte archive whose first entry is 400 bytes compressed,
            // the bar reads 0 for that entry and 0.4 for the next.
            progress = Mathf.FloorToInt(100 * unzippedShare);
            LoadingProgressBar.value = progress / 100f;

            if (directoryName.Length > 0)
            {
                string path = Path.Combine(_workingPath, directoryName);
                SfDebug.Log("FileName: " + path);
                if (IsInsideWorkingPath(path) && !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            string fileNamePath = _workingPath + "/" + theEntry.Name;
            // Entries with no file name, or whose path resolves outside the work directory, are
            // not written.
            if (fileName != string.Empty && IsInsideWorkingPath(fileNamePath))
            {
                using (FileStream streamWriter = File.Create(fileNamePath))
                {
                    int bufferSize = 2048;
                    byte[] data = new byte[bufferSize];
                    while (true)
                    {
                        // Reads the current entry's decompressed bytes in 2048-byte chunks until
                        // Read returns 0 at the end of that entry.
                        bufferSize = s.Read(data, 0, data.Length);
                        if (bufferSize > 0)
                        {
                            streamWriter.Write(data, 0, bufferSize);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            unzippedShare += ((float)theEntry.CompressedSize / new FileInfo(zipName).Length);

            yield return 0;
        }
        s.Close();

        // The integrity check only logs; loading goes on whatever it finds.
        CompareIntegrityTest();

        LoadObj();

        yield return 0;
    }

    /// <summary>
    /// Checks that each file of the archive stands, of its size, where the unzip wrote it.
    /// </summary>
    private void CompareIntegrityTest()
    {
        string differences = string.Empty;
        using (ICSharpCode.SharpZipLib.Zip.ZipFile archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(_workingPath + "/Archive.zip"))
        {
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in archive)
            {
                FileInfo file = new FileInfo(_workingPath + "/" + entry.Name);
                // Flags a file when it is missing or its length differs from the entry's
                // uncompressed Size; directory entries are ignored.
                if (entry.IsFile && (!file.Exists || file.Length != entry.Size))
                {
                    differences += " " + entry.Name;
                }
            }
        }
        if (differences == string.Empty)
        {
            SfDebug.Log("Integrity test passed");
        }
        else
        {
            SfDebug.LogError("Integrity test failed:" + differences);
        }
    }
    
    private void LoadObj()
    {
        SfDebug.Log("Load .obj");

        LoadingStepLabel.text = "Loading";
        // The bar switches to a radial fill so LoadingSpinner can sweep it while the model is
        // converted.
        LoadingProgressBarForeground.fillDirection = UISprite.FillDirection.Radial360;
        LoadingProgressBar.value = 0f;
        _isSpinnerOn = true;
        StartCoroutine(LoadingSpinner());

        if (!string.IsNullOrEmpty(_objPath))
        {
            // The second ConvertFile argument is true only when an .mtl path was recorded.
            if (!string.IsNullOrEmpty(_mtlPath))
            {
                ObjReader.use.ConvertFile(_objPath, true, StandardMaterial, TransparentMaterial);
            }
            else
            {
                SfDebug.LogWarning("No mtl");
                
                ObjReader.use.ConvertFile(_objPath, false, StandardMaterial, TransparentMaterial);
            }
        }

        // Deletion follows the ConvertFile calls; with no .obj found, nothing is converted, but
        // the work folder is still removed and navigation shown.
        CleanWorkingDirectory();

        SetActivePerspectiveCamera(IsStartingWithPerspectiveView);
        SetActiveFirstPersonController(!IsStartingWithPerspectiveView);
        SetActiveLoadingUi(false);
        SetActiveNavigationUi(true);

        _isSpinnerOn = false;

        SfDebug.Log("Load .obj done");
    }


    #region LoadingProgress
    IEnumerator LoadingSpinner()
    {
        while (_isSpinnerOn)
        {
            // Adds 0.01 per frame and wraps at 1, so the fill makes one turn about every 100
            // frames.
            LoadingProgressBar.value = (0.01f + LoadingProgressBar.value) % 1;
            yield return 0;
        }
    }
    #endregion LoadingProgress
    #endregion Rendered material files related methods

    #region UI Callbacks
    public void OnSwitchViewValueChange()
    {
        // The view is the inverse of the toggle: toggle off shows the perspective camera, toggle
        // on shows the touch first-person controller.
        var value = !UIToggle.current.value;
        SetActivePerspectiveCamera(value);
        SetActiveFirstPersonController(!value);
    }
    #region Codevalidation
    /// <summary>
    /// Sends _code as the "code" field to PostUrl; on success the response text becomes the whole
    /// ArchiveUrl and a download starts.
    /// </summary>
    IEnumerator PostCode()
    {
        WWWForm form = new WWWForm();
        form.AddField("code", _code);
        WWW postWww = new WWW(PostUrl, form);
        SfDebug.Log("Post code... " + _code);
        yield return 0;
        if (postWww.error != null)
        {
            SfDebug.LogError("WWW Error: " + postWww.error);
        }
        else
        {
            ArchiveUrl = postWww.text;
            StartCoroutine(DownloadArchive());
        }
    }

    private void WrongCode()
    {
        // Clears the input and marks the label red; used both for a badly formed code and for a
        // failed download.
        CodeInput.value = string.Empty;
        CodeLabel.text = "Wrong code";
        CodeLabel.color = Color.red;
    }

    public void OnCodeValidationClick()
    {
        _code = CodeInput.value;
        // A code must be exactly 13 characters; anything else is rejected before any request.
        if (string.IsNullOrEmpty(_code) || _code.Length != 13)
        {
            WrongCode();
        }
        else
        {
            if (!ArchiveUrl.EndsWith("/"))
            {
                ArchiveUrl += "/";
            }
            ArchiveUrl += (_code + ".zip");
            SfDebug.Log("Code " + _code);
            SfDebug.Log("ArchiveUrl " + ArchiveUrl);

            SetActiveCodeUi(false);
            SetActiveLoadingUi(true);

            StartCoroutine(DownloadArchive());
        }
    }
    #endregion Codevalidation

    public void OnResetCameraClick()
    {
        SfGameObjectReset reset = null;
        // The perspective camera takes precedence; otherwise the reset component is searched among
        // the touch controller's children, even when only FirstPersonController is active.
        if (PerspectiveCamera.activeSelf)
        {
            reset = PerspectiveCamera.GetComponent<SfGameObjectReset>();
            if (reset != null)
            {
                reset.Reset();
            }
        }
        else if (FirstPersonControllerTouch.activeSelf || FirstPersonController.activeSelf)
        {
            reset = FirstPersonControllerTouch.GetComponentInChildren<SfGameObjectReset>();
            if (reset != null)
            {
                reset.Reset();
            }
        }
    }

    public void OnQuitClick()
    {
        SfDebug.Log("Quit");
        Application.Quit();
    }
    #endregion UI Callbacks
}
