/*
 * Extension methods on GameObject that give a node-style API for color, alpha, scale, rotation,
 * anchored position, size, sprite, text and child management, built on Unity's Transform,
 * RectTransform, UI and renderer components. The color, alpha, sprite and text methods work on
 * whichever of Image, SpriteRenderer, TextMesh or Text the object carries, and do nothing when
 * none is found. The position and size methods act only on RectTransform objects. Teardown goes
 * through ObjectPool: removeFromParent and removeAllChildren call each other to clear a whole
 * subtree. Each removed node is then either moved under the pool's root object or destroyed at
 * once, and clone can take an object from the pool by name instead of instantiating it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UtilExtend;

/// <summary>
/// panel扩展
/// </summary>
public static class GameObjectPanelExtend
{
    /// <summary>
    /// Sets the color on this object and on its direct children only; grandchildren are left as
    /// they are. Each object goes through setColor, so on each one only the first matching
    /// component gets the color.
    /// </summary>
    public static void setColorAll(this GameObject gameObj, Color color)
    {
        gameObj.setColor(color);
        Transform transform = gameObj.transform;
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GameObject childGameObj = transform.GetChild(i).gameObject;
            childGameObj.setColor(color);
        }
    }
    /// <summary>
    /// Sets only the alpha and keeps each object's own RGB, which is read through getColor. Like
    /// setColorAll, it reaches direct children only. An object with none of the four components
    /// reads as (0,0,0,0), and nothing is written back to it.
    /// </summary>
    public static void setAlphaAll(this GameObject gameObj, float alpha)
    {
        Color color = gameObj.getColor();
        color.a = alpha;
        gameObj.setColor(color);
        Transform transform = gameObj.transform;
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GameObject childGameObj = transform.GetChild(i).gameObject;
            color = childGameObj.getColor();
            color.a = alpha;
            childGameObj.setColor(color);
        }
    }
    /// <summary>
    /// Unlike setColor, this changes both an Image and a SpriteRenderer when an object has both.
    /// The code is the same as setOpacity.
    /// </summary>
    public static void setAlpha(this GameObject gameObj, float alpha)
    {
        Color color;
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            color = image.color;
            color.a = alpha;
            image.color = color;
        }
        SpriteRenderer spriteRender = gameObj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            color = spriteRender.color;
            color.a = alpha;
            spriteRender.color = color;
        }
    }
    /// <summary>
    /// Returns a size for the caller's layout. For a UI Text it returns the preferred width from
    /// GetPreferredWidth and a fixed height of 35 when scaleFlag is set, otherwise 30. For a
    /// TextMesh it returns a fixed (0.6, 0.6). With neither component nothing is written and
    /// Vector2.zero comes back.
    /// </summary>
    public static Vector2 setText(this GameObject gameObj, string str, bool scaleFlag = false)
    {
        Text label = gameObj.GetComponent<Text>();
        if (label != null)
        {
            label.text = str;
            return new Vector2(label.GetPreferredWidth(), scaleFlag ? 35 : 30);
        }
        TextMesh text = gameObj.GetComponent<TextMesh>();
        if (text != null)
        {
            text.text = str;
            return new Vector2(0.6f,0.6f);
        }
        return Vector2.zero;
    }
    /// <summary>
    /// This is the only setter here that accepts a null object; it does nothing in that case.
    /// </summary>
    public static void setVisible(this GameObject gameObj, bool visible)
    {
        if (gameObj != null)
        {
            gameObj.SetActive(visible);
        }
    }
    /// <summary>
    /// activeSelf is the object's own flag, so this returns true even when an inactive parent hides
    /// it.
    /// </summary>
    public static bool isVisible(this GameObject gameObj)
    {
        return gameObj.activeSelf;
    }
    /// <summary>
    /// The z scale is always reset to 1, and the other axis is kept.
    /// </summary>
    public static void setScaleX(this GameObject gameObj, float scaleX)
    {
        Vector3 scale = new Vector3(scaleX, gameObj.transform.localScale.y, 1);
        gameObj.transform.localScale = scale;
    }
    public static void setScaleY(this GameObject gameObj, float scaleY)
    {
        Vector3 scale = new Vector3(gameObj.transform.localScale.x, scaleY, 1);
        gameObj.transform.localScale = scale;
    }
    public static float getScaleX(this GameObject gameObj)
    {
        return gameObj.transform.localScale.x;
    }
    public static float getScaleY(this GameObject gameObj)
    {
        return gameObj.transform.localScale.y;
    }
    /// <summary>
    /// A SpriteRenderer object gets the factor multiplied by 100, so setScale(0.5f) gives it a
    /// local scale of (50, 50, 1). Any other object gets (0.5, 0.5, 1). The z scale is always 1.
    /// </summary>
    public static void setScale(this GameObject gameObj, float scale)
    {
        if (gameObj.GetComponent<SpriteRenderer>() != null)
        {
            scale = scale * 100;
        }
        Vector3 vScale = new Vector3(scale, scale, 1);
        gameObj.transform.localScale = vScale;
    }
    public static void setScale(this GameObject gameObj, float scaleX,float scaleY)
    {
        if (gameObj.GetComponent<SpriteRenderer>() != null)
        {
            scaleX = scaleX * 100;
            scaleY = scaleY * 100;
        }
        Vector3 vScale = new Vector3(scaleX, scaleY, 1);
        gameObj.transform.localScale = vScale;
    }
    /// <summary>
    /// Replaces all three Euler angles and zeroes x and y. Unity reports localEulerAngles in the
    /// range 0 to 360, so after setRotation(-90) getRotation returns 270.
    /// </summary>
    public static void setRotation(this GameObject gameObj, float rotation)
    {
        Vector3 eulerAngles = new Vector3(0, 0, rotation);
        gameObj.transform.localEulerAngles = eulerAngles;
    }
    public static void setRotation(this GameObject gameObj, Vector3 vRotation)
    {
        Vector3 eulerAngles =vRotation;
        gameObj.transform.localEulerAngles = eulerAngles;
    }
    public static float getRotation(this GameObject gameObj)
    {
        return gameObj.transform.localEulerAngles.z;
    }
    /// <summary>
    /// Captures the child's local rotation, scale and, for UI objects, anchored position and
    /// sizeDelta. It reparents the child, then writes those values back so the child keeps them
    /// under its new parent.
    /// </summary>
    public static void addChild(this GameObject gameObj, GameObject child)
    {
        Vector3 vEulerAngles = new Vector3();
        Vector3 vScale = new Vector3();
        Vector2 vAnchoredPosition = new Vector2();
        Vector3 vAnchoredPosition3D = new Vector3();
        Vector2 vSizeDelta = new Vector2();

        Transform transform = child.transform;
        vEulerAngles = transform.localEulerAngles;
        vScale = transform.localScale;

        // A Unity Object converts to bool as "not null", so this is true only when the child has a
        // RectTransform.
        bool isUI = transform as RectTransform;
        if (isUI)
        {
            RectTransform rectTransform = transform as RectTransform;
            vAnchoredPosition = rectTransform.anchoredPosition;
            vAnchoredPosition3D = rectTransform.anchoredPosition3D;
            vSizeDelta = rectTransform.sizeDelta;
        }
        child.transform.SetParent(gameObj.transform, false);

        transform.localEulerAngles = vEulerAngles;
        transform.localScale = vScale;
        if (isUI)
        {
            RectTransform rectTransform = transform as RectTransform;
            rectTransform.anchoredPosition = vAnchoredPosition;
            // This is written after anchoredPosition, so the saved z from anchoredPosition3D is
            // the one that remains.
            rectTransform.anchoredPosition3D = vAnchoredPosition3D;
            rectTransform.sizeDelta = vSizeDelta;
        }
    }
    /// <summary>
    /// Transform.Find searches direct children by name and also takes a slash-separated path to go
    /// deeper. The method returns null when nothing matches.
    /// </summary>
    public static GameObject getChildByName(this GameObject gameObj, string name)
    {
        GameObject childGameObj = null;
        Transform transform = gameObj.transform;
        Transform childTransform = transform.Find(name);
        if (childTransform != null)
        {
            childGameObj = childTransform.gameObject;
        }
        return childGameObj;
    }
    /// <summary>
    /// The children are copied into an array first, because removeFromParent takes each removed
    /// child out of this transform and would shift the indices of a live loop. Every child whose
    /// tag matches is removed.
    /// </summary>
    public static void removeChildByTag(this GameObject gameObj, string tag)
    {
        GameObject childGameObj = null;
        Transform transform = gameObj.transform;
        int count = transform.childCount;
        GameObject[] childGameObjs = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            childGameObj = transform.GetChild(i).gameObject;
            childGameObjs[i] = childGameObj;
        }
        for (int i = 0; i < count; i++)
        {
            childGameObj = childGameObjs[i];
            // This compares GameObject.tag as a string.
            if (childGameObj.tag == tag)
            {
                childGameObj.removeFromParent();
            }
        }
    }
    public static List<GameObject> getChildren(this GameObject gameObj)
    {
        List<GameObject> children = new List<GameObject>();
        int count;
        Transform transform = gameObj.transform;
        count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            children.Add(transform.GetChild(i).gameObject);
        }
        return children;
    }
    /// <summary>
    /// Each direct child goes through setScale, so SpriteRenderer children get the factor
    /// multiplied by 100 while the others get it as given.
    /// </summary>
    public static void setChildrenScale(this GameObject gameObj, float scale)
    {
        int count;
        Transform transform = gameObj.transform;
        count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            transform.GetChild(i).gameObject.setScale(scale);
        }
    }
    public static int getChildrenCount(this GameObject gameObj)
    {
        int count = gameObj.transform.childCount;
        return count;
    }
    public static GameObject getParent(this GameObject gameObj)
    {
        GameObject parentGameObj = null;
        // A null parent converts to false, so a root object returns null.
        if (gameObj.transform.parent)
        {
            parentGameObj = gameObj.transform.parent.gameObject;
        }
        return parentGameObj;
    }
    /// <summary>
    /// Only the first direct child with a matching name is removed; the break also stops the loop
    /// before the shifted indices are read.
    /// </summary>
    public static void removeChildByName(this GameObject gameObj, string name)
    {
        Transform transform = gameObj.transform;
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GameObject childGameObj = transform.GetChild(i).gameObject;
            if (childGameObj.name == name)
            {
                childGameObj.removeAllChildren();
                childGameObj.removeFromParent();
                break;
            }
        }
    }
    public static void setParent(this GameObject gameObj, GameObject parent)
    {
        gameObj.transform.SetParent(parent.transform, false);
    }
    /// <summary>
    /// Clears the subtree first, with each descendant going through this same method. A name
    /// starting with "ccNode" is checked against the shared "ccNode" pool key. If that pool exists,
    /// the object is parked under the pool's root object and stored in the pool under its full
    /// name. Otherwise it is detached and destroyed at once.
    /// </summary>
    public static void removeFromParent(this GameObject gameObj)
    {
        gameObj.removeAllChildren();
        string index = gameObj.name;
        if (index.StartsWith("ccNode"))
        {
            index = "ccNode";
        }
        if (ObjectPool.getInstance().hasPool(index))
        {
            gameObj.transform.SetParent(ObjectPool.getInstance().rootObject.transform, false);
            // The key check uses the shortened index, but the object is stored under gameObj.name.
            ObjectPool.getInstance()[gameObj.name] = gameObj;
        }
        else
        {
            gameObj.transform.SetParent(null, false);
            UnityEngine.Object.DestroyImmediate(gameObj);
        }
    }
    /// <summary>
    /// Always takes child 0, because each removeFromParent call either reparents or destroys that
    /// child and shifts the rest down. The count is read once before the loop.
    /// </summary>
    public static void removeAllChildren(this GameObject gameObj)
    {
        Transform transform = gameObj.transform;
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GameObject childGameObj = transform.GetChild(0).gameObject;
            childGameObj.removeFromParent();
        }
    }
    /// <summary>
    /// Applies the same alpha to this object and its direct children through setOpacity. Unlike
    /// setAlphaAll, it ignores TextMesh and Text components.
    /// </summary>
    public static void setOpacityAll(this GameObject gameObj, float alpha)
    {
        gameObj.setOpacity(alpha);
        Transform transform = gameObj.transform;
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GameObject childGameObj = transform.GetChild(i).gameObject;
            childGameObj.setOpacity(alpha);
        }
    }
    public static void setOpacity(this GameObject gameObj, float alpha)
    {
        Color color;
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            color = image.color;
            color.a = alpha;
            image.color = color;
        }
        SpriteRenderer spriteRender = gameObj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            color = spriteRender.color;
            color.a = alpha;
            spriteRender.color = color;
        }
    }
    /// <summary>
    /// Fills one color per vertex so that the array length equals the mesh's vertexCount. Unity
    /// needs that match for the colors to be applied. The object must carry a MeshFilter.
    /// </summary>
    public static void setBackMeshColor(this GameObject gameObj, Color color)
    {
        MeshFilter meshFilter = gameObj.GetComponent<MeshFilter>();
        int count = meshFilter.mesh.vertexCount;
        Color[] cols = new Color[count];
        for (int i = 0; i < count; i++)
        {
            cols[i] = color;
        }
        meshFilter.mesh.colors = cols;
    }
    /// <summary>
    /// The caller's array should hold one entry per vertex of the mesh.
    /// </summary>
    public static void setBackMeshColors(this GameObject gameObj, Color[] colors)
    {
        MeshFilter meshFilter = gameObj.GetComponent<MeshFilter>();
        meshFilter.mesh.colors = colors;
    }
    /// <summary>
    /// Returns -1 when there is no Image, even if a SpriteRenderer is present. Callers can tell "no
    /// Image" apart from a real alpha, which runs from 0 to 1.
    /// </summary>
    public static float getOpacity(this GameObject gameObj)
    {
        Image image = gameObj.GetComponent<Image>();
        float alpha = -1;
        if (image != null)
        {
            alpha = image.color.a;
        }
        return alpha;
    }

    /// <summary>
    /// The SpriteRenderer takes priority, and the method returns after setting it. On an Image,
    /// SetNativeSize resizes the RectTransform to the sprite's own pixel size, and only when a
    /// sprite is given and isClone is true.
    /// </summary>
    public static void setSprite(this GameObject gameObj, Sprite sprite,bool isClone=true)
    {
        SpriteRenderer spriteRender = gameObj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            spriteRender.sprite = sprite;
            return;
        }
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
            if (sprite!= null &&isClone)
            {
                image.SetNativeSize();
            }
        }
    }
    /// <summary>
    /// Uses the same priority as setSprite. It returns null when the object has neither component.
    /// </summary>
    public static Sprite getSprite(this GameObject gameObj)
    {
        SpriteRenderer spriteRender = gameObj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            return spriteRender.sprite;
        }
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            return image.sprite;
        }
        return null;
    }

    /// <summary>
    /// Only the first component found in the order SpriteRenderer, Image, TextMesh, Text receives
    /// the color.
    /// </summary>
    public static void setColor(this GameObject gameObj, Color color)
    {
        SpriteRenderer spriteRender = gameObj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            spriteRender.color = color;
            return;
        }
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            image.color = color;
            return;
        }
        TextMesh text = gameObj.GetComponent<TextMesh>();
        if (text != null)
        {
            text.color = color;
            return;
        }
        Text uiText = gameObj.GetComponent<Text>();
        if (uiText!= null)
        {
            uiText.color = color;
            return;
        }
    }

    /// <summary>
    /// Every present component is read, and the one checked last wins: Text, then TextMesh, then
    /// SpriteRenderer, then Image. An object with none of them returns (0,0,0,0).
    /// </summary>
    public static Color getColor(this GameObject gameObj)
    {
        Color color = new Color();
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            color = image.color;
        }
        SpriteRenderer spriteRender = gameObj.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            color = spriteRender.color;
        }
        TextMesh text = gameObj.GetComponent<TextMesh>();
        if (text != null)
        {
            color = text.color;
        }
        Text uiText = gameObj.GetComponent<Text>();
        if (uiText != null)
        {
            color = uiText.color;
        }
        return color;
    }
    /// <summary>
    /// In this API the "anchor point" is the RectTransform pivot, which sets the point that
    /// positioning, rotation and scaling work around.
    /// </summary>
    public static void setAnchorPoint(this GameObject gameObj, Vector2 point)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.pivot = point;
        }
    }

    /// <summary>
    /// Puts anchorMin and anchorMax on the same point. The anchor rectangle then collapses, so
    /// sizeDelta equals the rect's actual size.
    /// </summary>
    public static void setAnchorsPoint(this GameObject gameObj, Vector2 point)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.anchorMax = point;
            rectTransform.anchorMin = point;
        }
    }
    public static Vector2 getAnchorPoint(this GameObject gameObj)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        Vector2 point = new Vector2();
        if (rectTransform != null)
        {
            point = rectTransform.pivot;
        }
        return point;
    }
    /// <summary>
    /// Uses Camera.main and converts the world position to screen pixels from the bottom-left. The
    /// depth z is dropped in the conversion to Vector2.
    /// </summary>
    public static Vector2 getScreenPosition(this GameObject gameObj)
    {
        Vector2 position = new Vector2();
        Transform transform = gameObj.transform;
        if (transform != null)
        {
            position = Camera.main.WorldToScreenPoint(transform.position);
        }
        return position;
    }
    /// <summary>
    /// Turns off both horizontal drag scrolling and, when there is one, input on the horizontal
    /// scrollbar.
    /// </summary>
    public static void setScrollHorizontalEnable(this GameObject gameObj, bool enable)
    {
        ScrollRect scrollRect = gameObj.GetComponent<ScrollRect>();
        if (scrollRect != null)
        {
            scrollRect.horizontal = enable;
            if (scrollRect.horizontalScrollbar != null)
                scrollRect.horizontalScrollbar.interactable = enable;
        }
    }
    /// <summary>
    /// Reads the scrollbar's normalized value, from 0 to 1. It returns 0 when there is no
    /// ScrollRect, but it needs a horizontal scrollbar once there is one.
    /// </summary>
    public static float getScrollHorizontalValue(this GameObject gameObj)
    {
        ScrollRect scrollRect = gameObj.GetComponent<ScrollRect>();
        if (scrollRect != null)
        {
            return scrollRect.horizontalScrollbar.value;
        }
        return 0;
    }
    public static void setScrollHorizontalValue(this GameObject gameObj, float value)
    {
        ScrollRect scrollRect = gameObj.GetComponent<ScrollRect>();
        if (scrollRect != null)
        {
            scrollRect.horizontalScrollbar.value=value;
        }
    }

    /// <summary>
    /// Acts on Image only. Unlike setSprite, it never calls SetNativeSize, so the RectTransform
    /// keeps its size.
    /// </summary>
    public static void setSpriteWithoutChangeSize(this GameObject gameObj, Sprite sprite)
    {
        
        Image image = gameObj.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
        }
    }
    public static void setContentSize(this GameObject gameObj, Vector2 size)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.sizeDelta = size;
        }
    }
    public static void setContentSizeX(this GameObject gameObj, float x)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        Vector2 size = new Vector2();
        if (rectTransform != null)
        {
            size = rectTransform.sizeDelta;
            size.x = x;
            rectTransform.sizeDelta = size;
        }
    }
    public static void setContentSizeY(this GameObject gameObj, float y)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        Vector2 size = new Vector2();
        if (rectTransform != null)
        {
            size = rectTransform.sizeDelta;
            size.y = y;
            rectTransform.sizeDelta = size;
        }
    }
    /// <summary>
    /// Returns sizeDelta, which matches the real size only when the anchors coincide.
    /// getContentRectSize reads the computed rect instead.
    /// </summary>
    public static Vector2 getContentSize(this GameObject gameObj)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        Vector2 size = new Vector2();
        if (rectTransform != null)
        {
            size = rectTransform.sizeDelta;
        }
        return size;
    }
    /// <summary>
    /// With anchors stretched from 0 to 1 across a 400-wide parent and a sizeDelta.x of -20, this
    /// gives a width of 380, while getContentSize gives -20.
    /// </summary>
    public static Vector2 getContentRectSize(this GameObject gameObj)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        Vector2 size = new Vector2();
        if (rectTransform != null)
        {
            size.x = rectTransform.rect.width;
            size.y = rectTransform.rect.height;
        }
        return size;
    }

    /// <summary>
    /// Writes the anchored position and resets z to 0.
    /// </summary>
    public static void setPosition(this GameObject gameObj, Vector2 position)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.anchoredPosition = position;
            rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, 0);
        }
    }
    /// <summary>
    /// anchoredPosition takes only x and y from the Vector3. The second assignment carries z as
    /// well.
    /// </summary>
    public static void setPosition(this GameObject gameObj, Vector3 position)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.anchoredPosition = position;
            rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, position.z);
        }
    }
    public static void setPosition(this GameObject gameObj, float x,float y)
    {
        gameObj.setPosition(new Vector2(x, y));
    }
    /// <summary>
    /// Keeps y and resets z to 0.
    /// </summary>
    public static void setPositionX(this GameObject gameObj, float x)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            Vector2 position = rectTransform.anchoredPosition;
            position.x = x;
            rectTransform.anchoredPosition = position;
            rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, 0);
        }
    }
    /// <summary>
    /// Keeps x and resets z to 0. Writing anchoredPosition3D updates the x and y of
    /// anchoredPosition as well.
    /// </summary>
    public static void setPositionY(this GameObject gameObj, float y)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            Vector2 position = rectTransform.anchoredPosition;
            position.y = y;
            rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, 0);
        }
    }
    /// <summary>
    /// Keeps the anchored x and y and changes only z.
    /// </summary>
    public static void setPositionZ(this GameObject gameObj, float z)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            Vector2 position = rectTransform.anchoredPosition;
            rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, z);
        }
    }
    /// <summary>
    /// Returns (0,0) for objects without a RectTransform.
    /// </summary>
    public static Vector2 getPosition(this GameObject gameObj)
    {
        RectTransform rectTransform = gameObj.transform as RectTransform;
        if (rectTransform != null)
        {
            return rectTransform.anchoredPosition;
        }
        return new Vector2();
    }
    /// <summary>
    /// When objName is not empty, the object is taken from ObjectPool by that name and obj itself
    /// is not used. Otherwise obj is instantiated. The copy gets the source's name back, in place
    /// of the "(Clone)" suffix Unity adds. When isClone is true and the result is a GameObject, its
    /// local rotation, scale and position, and its anchored position on UI objects, are reset to
    /// identity and zero.
    /// </summary>
    public static T clone<T>(this T obj, bool isClone = false, string objName = "") where T : Object
    {
        Object destObj;
        Transform transform = null;
        RectTransform rectTransform = null;
        Object srcObj = obj as Object;
        if (objName != string.Empty)
        {
            destObj = ObjectPool.getInstance()[objName];
            destObj.name = objName;
        }
        else
        {
            destObj = Object.Instantiate(srcObj);
            destObj.name = srcObj.name;
        }

        GameObject gameObj=destObj as GameObject;
        if (isClone && gameObj!=null)
        {
            transform = gameObj.transform;
            transform.localEulerAngles = new Vector3(0, 0, 0);
            transform.localScale = new Vector3(1, 1, 1);
            transform.localPosition=new Vector3(0, 0, 0);
            rectTransform = transform as RectTransform;
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = new Vector2(0, 0);
            }
        }
        // The "as" cast yields null if the pooled object is not of type T.
        return destObj as T;
    }
    /// <summary>
    /// Destroys the object in the same call instead of at the end of the frame. Later code in the
    /// same frame must not touch it.
    /// </summary>
    public static void destroy(this Object obj)
    {
        Object.DestroyImmediate(obj);
    }
    /// <summary>
    /// Uses Unity's overloaded ==, so this also returns true for a GameObject that has been
    /// destroyed but is still referenced. An extension method can be called on a null reference, so
    /// go.IsNull() does not throw.
    /// </summary>
    public static bool IsNull(this GameObject go)
    {
        if (go == null)
        {
            return true;
        }
        return false;
    }
}
