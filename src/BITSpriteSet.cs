/*
 * Loads a prefab of sprite holders, keeps a hidden clone of it, and copies six named sprites out
 * of its children into public fields for play, pause and record buttons. Init runs from the
 * constructor, so the sprites are filled in as soon as an instance exists.
 */
using UnityEngine;

public class BITSpriteSet : Singleton<BITSpriteSet>
{

    GameObject setObj;
    Transform[] transformArr;

    public Sprite bit_play;
    public Sprite bit_pause;
    public Sprite bit_stave_play;
    public Sprite bit_stave_pause;
    public Sprite bit_stave_record;
    public Sprite bit_stave_recording;

    public BITSpriteSet()
    {
        Init();
    }

    public void setOnParent(GameObject gameObject)
    {
        if (setObj != null)
        {
            setObj.setParent(gameObject);
        }
    }

    /// <summary>
    /// Scans by object name: the first match wins, and null is returned when no child has that
    /// name.
    /// </summary>
    Sprite FindSprite(string name)
    {
        Sprite result = null;

        foreach (var transform in transformArr)
        {
            if (transform.name == name)
            {
                result = transform.GetComponent<SpriteRenderer>().sprite;
                break;
            }
        }

        return result;
    }

    void Init()
    {
        GameObject obj = (GameObject)Resources.Load("Prefabs/Stave/BITSpriteSet");

        setObj = obj.clone();

        transformArr = setObj.GetComponentsInChildren<Transform>();

        // Deactivated so the holder's sprite renderers never draw; only their sprite references
        // are used.
        setObj.SetActive(false);

        if (setObj != null)
        {
            bit_play = FindSprite("bit_play");
            bit_pause = FindSprite("bit_pause");
            bit_stave_play = FindSprite("bit_stave_play");
            bit_stave_pause = FindSprite("bit_stave_pause");
            bit_stave_record = FindSprite("bit_stave_record");
            bit_stave_recording = FindSprite("bit_stave_recording");

            Debug.Log("BITSpriteSet init!!!");
        }
        obj = null;
    }
}
