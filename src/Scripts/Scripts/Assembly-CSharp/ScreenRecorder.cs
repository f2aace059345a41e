using UnityEngine;
using System.IO;
using System.Threading;
using System.Text;
using UnityEngine.Rendering;

public class ScreenRecorder : MonoBehaviour
{
    public enum Format { RAW, JPG, PNG, PPM };

    public int captureWidth = 1920;
    public int captureHeight = 1080;
    public bool optimizeForManyScreenshots = true;
    public Camera recordCamera;
    public GameObject hideGameObject;

    // configure with raw, jpg, png, or ppm (simple raw format)
    public Format format = Format.PPM;

    // folder to write output (defaults to data path)
    public string folder;

    // private vars for screenshot
    private Rect rect;
    private RenderTexture renderTexture;
    private Texture2D screenShot;
    private int counter = 0; // image #

    // commands received
    private bool captureScreenshot = false;
    private bool captureVideo = false;

    private string uniqueFilename(int width, int height)
    {
        // if folder not specified by now, use a good default
        if (folder == null || folder.Length == 0)
        {
            folder = Application.dataPath;
            if (Application.isEditor)
            {
                // put screenshots in folder above asset path so unity doesn't index the files
                var stringPath = folder + "/..";
                folder = Path.GetFullPath(stringPath);
            }

            folder += "/screenshots";

            // make sure directoroy exists
            Directory.CreateDirectory(folder);

            // count number of files of specified format in folder
            string mask = string.Format("screen_{0}x{1}*.{2}", width, height, format.ToString().ToLower());
            counter = Directory.GetFiles(folder, mask, SearchOption.TopDirectoryOnly).Length;
        }

        // use width, height, and counter for unique file name
        var filename = string.Format("{0}/screen_{1}x{2}_{3}.{4}", folder, width, height, counter, format.ToString().ToLower());

        // up counter for next call
        ++counter;

        // return unique filename
        return filename;
    }

    public void CaptureScreenshot()
    {
        captureScreenshot = true;
    }

    // create screenshot objects if needed
    void Update()
    {
        // get keystroke commands
        captureScreenshot |= Input.GetKeyDown("k");
        captureVideo = Input.GetKey("v");

        // if we need to save a screenshot
        if (captureScreenshot || captureVideo)
        {
            // capture the screenshot to the texture
            byte[] fileData = MakeScreenshot();

            string filename = uniqueFilename((int)rect.width, (int)rect.height);

            // pack screenshot as file header
            byte[] fileHeader = null;
            if (format == Format.PPM)
            {
                // create file header for ppm file
                string headerStr = string.Format("P6\n{0} {1}\n255\n", rect.width, rect.height);
                fileHeader = Encoding.ASCII.GetBytes(headerStr);
            }

            // create a file and write to it from another thread, IO operations are slow
            new Thread(() =>
            {
                var file = File.Create(filename);
                if (fileHeader != null)
                {
                    file.Write(fileHeader, 0, fileHeader.Length);
                }

                file.Write(fileData, 0, fileData.Length);
                file.Close();
                Debug.Log(string.Format("Wrote screenshot {0} of size {1}", filename, fileData.Length));
            }).Start();
        }
    }

    // capture screenshot and return bytes
    public byte[] MakeScreenshot()
    {
        var playData = GameManager.Instance.PlayData;
        recordCamera.transform.position = playData.baseBuilding == null ? GameManager.Instance.CurrentLevel.GetTile(new Location(playData.levelData.width / 2, playData.levelData.height / 2, 0)).transform.position : GameManager.Instance.CurrentLevel.GetTile(playData.baseBuilding.Location).transform.position;
        recordCamera.transform.position += new Vector3(0, 0, -10);

        captureScreenshot = false;

        if (hideGameObject != null)
        {
            hideGameObject.SetActive(false);
        }

        if (renderTexture == null)
        {
            // create screenshot objects
            rect = new Rect(0, 0, captureWidth, captureHeight);
            renderTexture = new RenderTexture(captureWidth, captureHeight, 24);
            screenShot = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);
        }

        // get screenshot image
        recordCamera.targetTexture = renderTexture;
        recordCamera.Render();
        RenderTexture.active = renderTexture;
        screenShot.ReadPixels(rect, 0, 0);
        recordCamera.targetTexture = null;
        RenderTexture.active = null;

        byte[] bytes = null;
        if (format == Format.RAW)
        {
            bytes = screenShot.GetRawTextureData();
        }
        else if (format == Format.PNG)
        {
            bytes = screenShot.EncodeToPNG();
        }
        else if (format == Format.JPG)
        {
            bytes = screenShot.EncodeToJPG();
        }
        else
        {
            bytes = screenShot.GetRawTextureData();
        }

        if (hideGameObject != null)
        {
            hideGameObject.SetActive(true);
        }

        if (!optimizeForManyScreenshots)
        {
            Destroy(renderTexture);
            renderTexture = null;
            screenShot = null;
        }

        return bytes;
    }
}
