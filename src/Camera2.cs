/*
 * Saves a single PNG screenshot of what the attached camera renders, named with a test2 prefix.
 * Start allocates a screen-sized RGB24 texture and caches the persistent data folder. OnPostRender
 * fires after each render of this camera, but TakePhoto runs only on the first call because jj
 * starts at 1 and is incremented every call. TakePhoto copies the frame, encodes it and writes the
 * file.
 */
using System;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
/// <summary>
/// 测试摄像头
/// </summary>
public class Camera2 : MonoBehaviour {
    Texture2D frameTexture;
    private string folder1;
    private int jj = 1;
    void Start()
    {
        frameTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false, false);
        folder1 = Application.persistentDataPath;
    }
    // Update is called once per frame
   void Update () {
       

    }

    void OnPostRender()
    {
        if (jj == 1)
        {
            TakePhoto();
        }
        jj++;
    }
    
    void TakePhoto()
    {
        

        // ReadPixels reads the active render target from its bottom-left corner, so it needs the
        // finished frame available in OnPostRender.
        frameTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        frameTexture.Apply();
       
        byte[] bytes1 = frameTexture.GetRawTextureData();
        byte[] bytes3 = frameTexture.GetRawTextureData();

       

        byte[] bytes2 = frameTexture.GetRawTextureData();
       
        byte[] tx = frameTexture.EncodeToPNG();
       
        if (tx != null)
        {
            // DateTime.Now.Millisecond ranges 0 to 999, giving names such as test2437.png.
            string strr = folder1 + "/test2" + DateTime.Now.Millisecond + ".png";
            FileStream fs2 = new FileStream(strr, FileMode.Create);
            fs2.Write(tx, 0, tx.Length);
            fs2.Flush();
            fs2.Close();
            fs2.Dispose();
            Debug.Log(strr);
        }

      
    
        
    }



}
