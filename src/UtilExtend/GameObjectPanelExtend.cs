/*
 * Extension methods that give Unity GameObjects short calls for transform, hierarchy, rendering
 * and UI work, so callers skip component lookups. Most setters look up one component
 * (SpriteRenderer, Image, Text, TextMesh, RectTransform, ScrollRect and so on) and quietly do
 * nothing when it is missing, while getters fall back to zero, null, an empty string or -1.
 * Removal goes through removeFromParent, which empties the subtree depth-first and then either
 * hands each object to ObjectPool by name or destroys it at once. clone is the matching way back
 * in: a name pulls an object from the same pool, otherwise the object is instantiated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UtilExtend;

namespace UtilExtend
{
    /// <summary>
    /// Every member is a stateless extension method; the only shared state they touch is the
    /// ObjectPool singleton used by removeFromParent and clone.
    /// </summary>
    public static class GameObjectPanelExtend
    {
        #region Scale

        /// <summary>
        /// Keeps the current Y scale but always forces Z to 1, so any Z scale set elsewhere is
        /// overwritten.
        /// </summary>
        public static void setScaleX(this GameObject gameObj, float scaleX)
        {
            Vector3 s = new Vector3(scaleX, gameObj.transform.localScale.y, 1);
            gameObj.transform.localScale = s;
        }

        /// <summary>
        /// Mirror of setScaleX: keeps X, replaces Y and forces Z to 1.
        /// </summary>
        public static void setScaleY(this GameObject gameObj, float scaleY)
        {
            Vector3 s = new Vector3(gameObj.transform.localScale.x, scaleY, 1);
            gameObj.transform.localScale = s;
        }

        /// <summary>
        /// Reads the raw local scale, with no adjustment for SpriteRenderer objects.
        /// </summary>
        public static float getScaleX(this GameObject gameObj)
        {
            return gameObj.transform.localScale.x;
        }

        public static float getScaleY(this GameObject gameObj)
        {
            return gameObj.transform.localScale.y;
        }

        #endregion

        #region SortOrder
        
        /// <summary>
        /// Only affects objects with a SpriteRenderer; UI Image or Text objects are left unchanged.
        /// </summary>
        public static void setSortingOrder(this GameObject gameObj, int order)
        {
            SpriteRenderer sr = gameObj.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.sortingOrder = order;
            }
        }

        #endregion

        #region Scale

        /// <summary>
        /// Objects carrying a SpriteRenderer get the value multiplied by 100, so setScale(0.5f)
        /// gives localScale (50, 50, 1) on a sprite but (0.5, 0.5, 1) on a UI element. Z is always
        /// 1.
        /// </summary>
        public static void setScale(this GameObject gameObj, float scale)
        {
            if (gameObj.GetComponent<SpriteRenderer>() != null)
                scale *= 100;
            Vector3 s = new Vector3(scale, scale, 1);
            gameObj.transform.localScale = s;
        }

        /// <summary>
        /// Same ×100 rule applied to each axis separately: (0.2, 0.4) on a SpriteRenderer object
        /// becomes (20, 40, 1).
        /// </summary>
        public static void setScale(this GameObject gameObj, float scaleX, float scaleY)
        {
            if (gameObj.GetComponent<SpriteRenderer>() != null)
            {
                scaleX *= 100;
                scaleY *= 100;
            }
            Vector3 s = new Vector3(scaleX, scaleY, 1);
            gameObj.transform.localScale = s;
        }

        /// <summary>
        /// Returns localScale X and Y exactly as stored, so a sprite scaled with setScale(0.5f)
        /// reads back as (50, 50).
        /// </summary>
        public static Vector2 getScale(this GameObject gameObj)
        {
            return new Vector2() { x = gameObj.transform.localScale.x, y = gameObj.transform.localScale.y };
        }

        #endregion

        #region Rotation

        /// <summary>
        /// Rotates about Z only and resets any X and Y rotation to 0.
        /// </summary>
        public static void setRotation(this GameObject gameObj, float rotation)
        {
            Vector3 r = new Vector3(0, 0, rotation);
            gameObj.transform.localEulerAngles = r;
        }

        /// <summary>
        /// Replaces all three local Euler angles with the given vector.
        /// </summary>
        public static void setRotation(this GameObject gameObj, Vector3 vRotation)
        {
            Vector3 r = vRotation;
            gameObj.transform.localEulerAngles = r;
        }

        /// <summary>
        /// Unity returns local Euler angles normalised to the range 0–360, so a rotation set as -90
        /// reads back as 270.
        /// </summary>
        public static float getRotation(this GameObject gameObj)
        {
            return gameObj.transform.localEulerAngles.z;
        }

        #endregion

        #region Parent/Child

        /// <summary>
        /// Reparents child under this object and keeps its local layout: local rotation and scale,
        /// plus anchored position and size for UI (RectTransform) children, are captured before
        /// SetParent and written back afterwards.
        /// </summary>
        public static void addChild(this GameObject gameObj, GameObject child)
        {
            Transform trans = child.transform;
            Vector3 angles = trans.localEulerAngles;
            Vector3 localScale = trans.localScale;

            // The cast yields null for plain Transforms, so the RectTransform capture and restore
            // steps run only for UI objects.
            RectTransform rect = trans as RectTransform;
            Vector2 pivot = new Vector2();
            Vector3 anchoredPosition3D = new Vector3();
            Vector2 sizeDelta = new Vector2();

            if (rect)
            {
                // The local named pivot holds the anchored position, not RectTransform.pivot.
                pivot = rect.anchoredPosition;
                anchoredPosition3D = rect.anchoredPosition3D;
                sizeDelta = rect.sizeDelta;
            }

            // worldPositionStays is false, so Unity keeps the child's local values rather than
            // adjusting them to hold its world pose under the new parent.
            child.transform.SetParent(gameObj.transform, false);
            trans.localEulerAngles = angles;
            trans.localScale = localScale;

            if (rect)
            {
                rect.anchoredPosition = pivot;
                // Written after anchoredPosition, so its X and Y match and it also brings back the
                // saved Z.
                rect.anchoredPosition3D = anchoredPosition3D;
                rect.sizeDelta = sizeDelta;
            }
        }

        /// <summary>
        /// Returns null when nothing matches. The name goes to Transform.Find, which searches
        /// direct children and also accepts a slash-separated path such as "Panel/Icon".
        /// </summary>
        public static GameObject getChildByName(this GameObject gameObj, string name)
        {
            GameObject childObj = null;
            Transform parentTrans = gameObj.transform;
            Transform nodeTrans = parentTrans.Find(name);
            if (nodeTrans != null)
            {
                childObj = nodeTrans.gameObject;
            }

            return childObj;
        }

        /// <summary>
        /// Builds a new list of direct children in sibling order; grandchildren are not included,
        /// and a childless object gives an empty list.
        /// </summary>
        public static List<GameObject> getChildren(this GameObject gameObj)
        {
            List<GameObject> list = new List<GameObject>();
            int count;
            Transform parentTrans = gameObj.transform;
            {
                count = parentTrans.childCount;
                for (int i = 0; i < count; i++)
                {
                    list.Add(parentTrans.GetChild(i).gameObject);
                }
            }
            return list;
        }

        /// <summary>
        /// Each direct child goes through setScale, so children with a SpriteRenderer get the ×100
        /// factor and UI children do not. Deeper descendants are left alone.
        /// </summary>
        public static void setChildrenScale(this GameObject gameObj, float scale)
        {
            int count;
            Transform parentTrans = gameObj.transform;
            {
                count = parentTrans.childCount;
                for (int i = 0; i < count; i++)
                {
                    setScale(parentTrans.GetChild(i).gameObject, scale);
                }
            }
        }

        /// <summary>
        /// Counts direct children only.
        /// </summary>
        public static int getChildrenCount(this GameObject gameObj)
        {
            int count = gameObj.transform.childCount;
            return count;
        }

        /// <summary>
        /// 获取父节点.
        /// </summary>
        /// <param name="gameObj"></param>
        /// <returns></returns>
        public static GameObject getParent(this GameObject gameObj)
        {
            // Returns null for a root object.
            GameObject parentObj = null;
            if (gameObj.transform.parent)
            {
                parentObj = gameObj.transform.parent.gameObject;
            }
            return parentObj;
        }

        /// <summary>
        /// 设置父节点.
        /// </summary>
        /// <param name="gameObj"></param>
        /// <param name="parent"></param>
        public static void setParent(this GameObject gameObj, GameObject parent)
        {
            // parent must not be null, because its transform is read directly. Passing false keeps
            // the object's local position, rotation and scale.
            gameObj.transform.SetParent(parent.transform, false);
        }

        #endregion

        #region delete

        /// <summary>
        /// Removes this object's whole subtree through removeAllChildren, which calls back into
        /// this method for each child, so the deepest objects go first. Each object is then either
        /// parked with the pool or destroyed. In both branches it leaves its old parent at once,
        /// and removeAllChildren depends on that.
        /// </summary>
        public static void removeFromParent(this GameObject gameObj)
        {
            removeAllChildren(gameObj);

            string objName = gameObj.name;
            // All names beginning with "ccNode" share one pool key, so "ccNode_12" and
            // "ccNodeIcon" are both looked up as "ccNode".
            if(objName.StartsWith("ccNode"))
            {
                objName = "ccNode";
            }
            // With a pool for the key, the object is moved under the pool's rootObject (keeping
            // local values) and assigned to the pool's indexer under that key instead of being
            // destroyed.
            if (ObjectPool.getInstance().hasPool(objName))
            {
                gameObj.transform.SetParent(ObjectPool.getInstance().rootObject.transform, false);
                ObjectPool.getInstance()[objName] = gameObj;
            }
            else
            {
                // Detaches first and then calls DestroyImmediate, so the parent's child list
                // shrinks right away rather than at the end of the frame.
                gameObj.transform.SetParent(null, false);
                GameObject.DestroyImmediate(gameObj);
            }
        }

        /// <summary>
        /// The child count is read once, and every pass takes index 0. Each removeFromParent moves
        /// that child out, so the next one shifts down to 0. With 3 children the loop runs three
        /// times, always on GetChild(0).
        /// </summary>
        public static void removeAllChildren(this GameObject gameObj)
        {
            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject childObj = parentTrans.GetChild(0).gameObject;
                removeFromParent(childObj);
            }
        }

        /// <summary>
        /// Removes every direct child whose tag matches. The loop runs from the last index down, so
        /// removing child i does not shift children not yet visited.
        /// </summary>
        public static void removeChildrenByTag(this GameObject gameObj, string tag)
        {
            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = count - 1; i >= 0; i--)
            {
                GameObject childObj = parentTrans.GetChild(i).gameObject;
                if (String.Equals(tag, childObj.tag))
                {
                    removeFromParent(childObj);
                }
            }
        }

        /// <summary>
        /// Only the first direct child with that exact name, in sibling order, is removed, together
        /// with its subtree; the loop stops there.
        /// </summary>
        public static void removeChildByName(this GameObject gameObj, string name)
        {
            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject childObj = parentTrans.GetChild(i).gameObject;
                if (childObj.name == name)
                {
                    removeAllChildren(childObj);
                    removeFromParent(childObj);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes only the first direct child whose tag matches, then stops; removeChildrenByTag
        /// removes all matches.
        /// </summary>
        public static void removeChildByTag(this GameObject gameObj, string tag)
        {
            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject childObj = parentTrans.GetChild(i).gameObject;
                if (childObj.tag == tag)
                {
                    removeFromParent(childObj);
                    break;
                }
            }
        }
        #endregion

        #region Image
        /// <summary>
        /// Touches only a UI Image and never calls SetNativeSize, so the RectTransform keeps its
        /// current size. SpriteRenderer objects are ignored.
        /// </summary>
        public static void setSpriteWithoutChangeSize(this GameObject gameObj, Sprite sprite)
        {
            Image img = gameObj.GetComponent<Image>();
            if (img != null)
            {
                img.sprite = sprite;
            }
        }

        /// <summary>
        /// A SpriteRenderer takes priority over an Image. On the Image path, SetNativeSize resizes
        /// the RectTransform to the sprite's pixel size only when a sprite is given and isClone is
        /// true, so passing null just clears the sprite without resizing.
        /// </summary>
        public static void setSprite(this GameObject gameObj, Sprite sprite, bool isClone = true)
        {
            SpriteRenderer sr = gameObj.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.sprite = sprite;
            }
            else
            {
                Image img = gameObj.GetComponent<Image>();
                if (img != null)
                {
                    img.sprite = sprite;
                    if (sprite != null && isClone)
                    {
                        img.SetNativeSize();
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup order as setSprite: the SpriteRenderer sprite if present, else the Image
        /// sprite, else null.
        /// </summary>
        public static Sprite getSprite(this GameObject gameObj)
        {
            SpriteRenderer sr = gameObj.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                return sr.sprite;
            }
            else
            {
                Image img = gameObj.GetComponent<Image>();
                if (img != null)
                {
                    return img.sprite;
                }
            }
            return null;
        }
        #endregion

        #region Color
        /// <summary>
        /// Colours only the first component found in the order SpriteRenderer, Image, TextMesh,
        /// Text. An object with both an Image and a Text therefore has only its Image recoloured.
        /// </summary>
        public static void setColor(this GameObject gameObj, Color color)
        {
            SpriteRenderer sr = gameObj.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.color = color;
            }
            else
            {
                Image img = gameObj.GetComponent<Image>();
                if (img != null)
                {
                    img.color = color;
                }
                else
                {
                    TextMesh txtMesh = gameObj.GetComponent<TextMesh>();
                    if (txtMesh != null)
                    {
                        txtMesh.color = color;
                    }
                    else
                    {
                        Text text = gameObj.GetComponent<Text>();
                        if (text != null)
                        {
                            text.color = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs a MeshFilter and paints every vertex the same colour: an array as long as the
        /// vertex count (4 for a quad) is filled and assigned as the mesh's vertex colours.
        /// </summary>
        public static void setBackMeshColor(this GameObject gameObj, Color color)
        {
            MeshFilter mf = gameObj.GetComponent<MeshFilter>();
            int meshColorLength = mf.mesh.vertexCount;
            Color[] cs = new Color[meshColorLength];
            for (int i = 0; i < meshColorLength; i++)
            {
                cs[i] = color;
            }
            mf.mesh.colors = cs;
        }

        /// <summary>
        /// Assigns the array as given; callers are expected to supply one colour per vertex.
        /// </summary>
        public static void setBackMeshColors(this GameObject gameObj, Color[] colors)
        {
            MeshFilter mf = gameObj.GetComponent<MeshFilter>();
            mf.mesh.colors = colors;
        }

        /// <summary>
        /// Covers this object and its direct children only; grandchildren keep their colours.
        /// </summary>
        public static void setColorAll(this GameObject gameObj, Color color)
        {
            gameObj.setColor(color);

            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject childObj = parentTrans.GetChild(i).gameObject;
                childObj.setColor(color);
            }
        }

        /// <summary>
        /// For this object and each direct child, reads the colour with getColor, swaps only the
        /// alpha and writes it back with setColor, so RGB is kept. An object with none of the four
        /// colour components reads as (0,0,0,0) and setColor then changes nothing.
        /// </summary>
        public static void setAlphaAll(this GameObject gameObj, float alpha)
        {
            Color color = gameObj.getColor();
            color.a = alpha;
            gameObj.setColor(color);

            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject childObj = parentTrans.GetChild(i).gameObject;
                Color cColor = childObj.getColor();
                cColor.a = alpha;
                childObj.setColor(cColor);
            }
        }
        #endregion

        #region Text
        /// <summary>
        /// Sets the string and returns a size. A Text returns its preferred width from
        /// TextPanelExtend with a fixed height of 35 when scaleFlag is true or 30 otherwise. A
        /// TextMesh returns (0.6, 0.6), and an object with neither returns Vector2.zero.
        /// </summary>
        public static Vector2 setText(this GameObject gameObj, string str, bool scaleFlag = false)
        {
            Text text = gameObj.GetComponent<Text>();
            if (text != null)
            {
                text.text = str;

                return new Vector2(TextPanelExtend.GetPreferredWidth(text), scaleFlag ? 35 : 30);
            }
            else
            {
                TextMesh txtMesh = gameObj.GetComponent<TextMesh>();
                if (txtMesh != null)
                {
                    txtMesh.text = str;
                    return new Vector2(0.6f, 0.6f);
                }
            }

            return Vector2.zero;
        }

        /// <summary>
        /// Returns an empty string, not null, when the object has no InputField.
        /// </summary>
        public static string getInputText(this GameObject gameObj)
        {
            InputField text = gameObj.GetComponent<InputField>();
            if (text != null)
            {
                return text.text;
            }

            return string.Empty;
        }

        #endregion

        #region Button
        /// <summary>
        /// Reuses an existing Button or adds one. Listeners accumulate, so calling this twice with
        /// the same action makes one click run it twice.
        /// </summary>
        public static void addButton(this GameObject gameObj, UnityEngine.Events.UnityAction clientEvent)
        {
            Button btn = gameObj.GetComponent<Button>();
            if (btn == null)
            {
                btn = gameObj.AddComponent<Button>();
            }
            btn.onClick.AddListener(clientEvent);
        }

        /// <summary>
        /// Expects a direct child named "Text" with a Text component; the Find and GetComponent
        /// results are used without null checks.
        /// </summary>
        public static void setButtonText(this GameObject gameObj, string text)
        {
            Button btn = gameObj.GetComponent<Button>();
            if (btn != null)
            {
                btn.transform.Find("Text").GetComponent<Text>().text = text;
            }
        }
        #endregion

        #region Slider
        /// <summary>
        /// Silently ignored without a Slider; Unity's Slider clamps the value to its min and max.
        /// </summary>
        public static void setSliderValue(this GameObject gameObj, float value)
        {
            Slider slider = gameObj.GetComponent<Slider>();
            if (slider != null)
            {
                slider.value = value;
            }
        }
        #endregion

        #region Scroll
        /// <summary>
        /// Turns horizontal dragging on or off, and matches the horizontal scrollbar's interactable
        /// state when a scrollbar is assigned.
        /// </summary>
        public static void setScrollHorizontalEnable(this GameObject gameObj, bool enable)
        {
            ScrollRect scrollView = gameObj.GetComponent<ScrollRect>();
            if (scrollView != null)
            {
                scrollView.horizontal = enable;
                if (scrollView.horizontalScrollbar != null)
                    scrollView.horizontalScrollbar.interactable = enable;
            }
        }

        /// <summary>
        /// Works through the horizontal scrollbar, so the ScrollRect must have one assigned.
        /// Scrollbar values run from 0 to 1.
        /// </summary>
        public static void setScrollHorizontalValue(this GameObject gameObj, float value)
        {

            ScrollRect scrollView = gameObj.GetComponent<ScrollRect>();
            if (scrollView != null)
            {
                scrollView.horizontalScrollbar.value = value;
            }
        }

        /// <summary>
        /// Returns 0 when the object has no ScrollRect; otherwise it needs an assigned horizontal
        /// scrollbar, like the setter.
        /// </summary>
        public static float getScrollHorizontalValue(this GameObject gameObj)
        {

            ScrollRect scrollView = gameObj.GetComponent<ScrollRect>();
            if (scrollView != null)
            {
                return scrollView.horizontalScrollbar.value;
            }
            return 0f;
        }
        #endregion

        #region Opacity
        /// <summary>
        /// Checks all four components and lets each later match overwrite the earlier one, so the
        /// order of precedence is Text, then TextMesh, then SpriteRenderer, then Image. With none
        /// of them the result is (0,0,0,0).
        /// </summary>
        public static Color getColor(this GameObject gameObj)
        {
            Color color = new Color();
            Image img = gameObj.GetComponent<Image>();
            if (img != null)
            {
                color = img.color;
            }

            SpriteRenderer sr = gameObj.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                color = sr.color;
            }

            TextMesh txtMesh = gameObj.GetComponent<TextMesh>();
            if (txtMesh != null)
            {
                color = txtMesh.color;
            }

            Text text = gameObj.GetComponent<Text>();
            if (text != null)
            {
                color = text.color;
            }
            return color;
        }

        /// <summary>
        /// Applies setOpacity to this object and its direct children only.
        /// </summary>
        public static void setOpacityAll(this GameObject gameObj, float alpha)
        {
            gameObj.setOpacity(alpha);

            Transform parentTrans = gameObj.transform;
            int count = parentTrans.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject childObj = parentTrans.GetChild(i).gameObject;
                childObj.setOpacity(alpha);
            }
        }

        /// <summary>
        /// Unlike setColor, this changes the alpha on both the Image and the SpriteRenderer when an
        /// object has both. Text and TextMesh colours are not touched.
        /// </summary>
        public static void setOpacity(this GameObject gameObj, float alpha)
        {
            Image img = gameObj.GetComponent<Image>();
            Color c;
            if (img != null)
            {
                c = img.color;
                c.a = alpha;
                img.color = c;
            }
            SpriteRenderer sr = gameObj.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                c = sr.color;
                c.a = alpha;
                sr.color = c;
            }
        }

        /// <summary>
        /// Reads alpha from an Image only and returns -1 when there is none, so SpriteRenderer
        /// objects always report -1.
        /// </summary>
        public static float getOpacity(this GameObject gameObj)
        {
            Image img = gameObj.GetComponent<Image>();
            float alpha = -1;
            if (img != null)
            {
                alpha = img.color.a;
            }
            return alpha;
        }
        #endregion

        #region Frame

        /// <summary>
        /// Despite the name this sets the RectTransform pivot: (0.5, 0.5) centres it and (0, 0)
        /// puts it at the bottom-left. Non-UI objects are ignored.
        /// </summary>
        public static void setAnchorPoint(this GameObject gameObj, Vector2 point)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                trans.pivot = point;
            }
        }

        /// <summary>
        /// Sets anchorMin and anchorMax to the same point, which collapses the anchors so that
        /// sizeDelta equals the element's real size.
        /// </summary>
        public static void setAnchorsPoint(this GameObject gameObj, Vector2 point)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                trans.anchorMax = point;
                trans.anchorMin = point;
            }
        }

        /// <summary>
        /// Returns the pivot, or (0, 0) for objects without a RectTransform.
        /// </summary>
        public static Vector2 getAnchorPoint(this GameObject gameObj)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            Vector2 point = new Vector2();
            if (trans != null)
            {
                point = trans.pivot;
            }
            return point;
        }

        /// <summary>
        /// Writes sizeDelta. That equals the displayed size only while the anchors share one point,
        /// as set by setAnchorsPoint.
        /// </summary>
        public static void setContentSize(this GameObject gameObj, Vector2 size)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                trans.sizeDelta = size;
            }
        }

        /// <summary>
        /// Replaces only the X of sizeDelta and keeps Y; ignored for non-UI objects.
        /// </summary>
        public static void setContentSizeX(this GameObject gameObj, float x)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            Vector2 size = new Vector2();
            if (trans != null)
            {
                size = trans.sizeDelta;
                size.x = x;
                trans.sizeDelta = size;
            }
        }

        /// <summary>
        /// Replaces only the Y of sizeDelta and keeps X.
        /// </summary>
        public static void setContentSizeY(this GameObject gameObj, float y)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            Vector2 size = new Vector2();
            if (trans != null)
            {
                size = trans.sizeDelta;
                size.y = y;
                trans.sizeDelta = size;
            }
        }

        /// <summary>
        /// Returns raw sizeDelta, which for stretched anchors is an offset rather than a size.
        /// </summary>
        public static Vector2 getContentSize(this GameObject gameObj)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            Vector2 size = new Vector2();
            if (trans != null)
            {
                size = trans.sizeDelta;
            }
            return size;
        }

        /// <summary>
        /// Returns the computed rect size. With anchors stretched across an 800-wide parent and a
        /// sizeDelta.x of -20, getContentSize gives -20 for X but this gives 780.
        /// </summary>
        public static Vector2 getContentRectSize(this GameObject gameObj)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            Vector2 size = new Vector2();
            if (trans != null)
            {
                size.x = trans.rect.width;
                size.y = trans.rect.height;
            }
            return size;
        }

        #endregion

        #region Position
        /// <summary>
        /// Sets X and Y through anchoredPosition, then writes anchoredPosition3D with the same X
        /// and Y and Z set to 0.
        /// </summary>
        public static void setPosition(this GameObject gameObj, Vector2 position)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                trans.anchoredPosition = position;
                trans.anchoredPosition3D = new Vector3(position.x, position.y, 0);
            }
        }

        /// <summary>
        /// anchoredPosition takes the Vector3 converted to Vector2 (Z dropped), and
        /// anchoredPosition3D then sets the Z as well.
        /// </summary>
        public static void setPosition(this GameObject gameObj, Vector3 position)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                trans.anchoredPosition = position;
                trans.anchoredPosition3D = new Vector3(position.x, position.y, position.z);
            }
        }

        /// <summary>
        /// Goes through the Vector2 overload, so Z is reset to 0.
        /// </summary>
        public static void setPosition(this GameObject gameObj, float x, float y)
        {
            setPosition(gameObj, new Vector2(x, y));
        }

        /// <summary>
        /// Keeps Y, replaces X, and resets Z to 0.
        /// </summary>
        public static void setPositionX(this GameObject gameObj, float x)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                Vector2 pos = trans.anchoredPosition;
                pos.x = x;
                trans.anchoredPosition = pos;
                trans.anchoredPosition3D = new Vector3(pos.x, pos.y, 0);
            }
        }

        /// <summary>
        /// Keeps X from anchoredPosition, uses the new Y, and writes only anchoredPosition3D with Z
        /// reset to 0.
        /// </summary>
        public static void setPositionY(this GameObject gameObj, float y)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                Vector2 pos = trans.anchoredPosition;
                pos.y = y;
                trans.anchoredPosition3D = new Vector3(pos.x, pos.y, 0);
            }
        }

        /// <summary>
        /// Keeps the anchored X and Y and changes only Z.
        /// </summary>
        public static void setPositionZ(this GameObject gameObj, float z)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                Vector2 pos = trans.anchoredPosition;
                trans.anchoredPosition3D = new Vector3(pos.x, pos.y, z);
            }
        }

        /// <summary>
        /// Returns (0, 0) for objects without a RectTransform.
        /// </summary>
        public static Vector2 getPosition(this GameObject gameObj)
        {
            RectTransform trans = gameObj.transform as RectTransform;
            if (trans != null)
            {
                return trans.anchoredPosition;
            }
            return new Vector2();
        }

        /// <summary>
        /// Projects the world position through Camera.main, which must exist, and keeps screen X
        /// and Y in pixels while the depth component is dropped.
        /// </summary>
        public static Vector2 getScreenPosition(this GameObject gameObj)
        {
            Vector2 pos = new Vector2();
            Transform trans = gameObj.transform;
            if (trans != null)
            {
                pos = Camera.main.WorldToScreenPoint(trans.position); ;
            }
            return pos;
        }

        #endregion

        #region Visible
        /// <summary>
        /// Null-guarded; SetActive changes activeSelf, which also hides the object's children.
        /// </summary>
        public static void setVisible(this GameObject gameObj, bool visible)
        {
            if (gameObj != null)
            {
                gameObj.SetActive(visible);
            }
        }

        /// <summary>
        /// Reports activeSelf, so a child whose own flag is on still reports true while a parent is
        /// inactive.
        /// </summary>
        public static bool isVisible(this GameObject gameObj)
        {
            return gameObj.activeSelf;
        }
        #endregion

        #region Clip
        /// <summary>
        /// Adds a UI Mask, which clips child graphics to this object's graphic; isClip and
        /// clearClip look for that same component.
        /// </summary>
        public static void clip(this GameObject gameObj)
        {
            gameObj.AddComponent<Mask>();
        }

        public static bool isClip(this GameObject gameObj)
        {
            Mask mask = null;
            mask = gameObj.GetComponent<Mask>();
            if (mask != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Removes the Mask with DestroyImmediate, so clipping stops right away and isClip returns
        /// false straight after.
        /// </summary>
        public static void clearClip(this GameObject gameObj)
        {
            Mask mask = null;
            mask = gameObj.GetComponent<Mask>();
            if (mask)
            {
                GameObject.DestroyImmediate(mask);
            }
        }
        #endregion

        #region Clone and Destory
        /// <summary>
        /// With objName empty, the object is instantiated and given the source's name, without
        /// Unity's "(Clone)" suffix. With objName set, the object comes from the ObjectPool indexer
        /// under that name instead and obj is not used. When isClone is true and the result is a
        /// GameObject, its local rotation, scale, position and anchored position are reset to
        /// identity or zero. The result is cast to T, giving null on a type mismatch.
        /// </summary>
        public static T clone<T>(this T obj, bool isClone = false, string objName = "") where T : UnityEngine.Object
        {
            UnityEngine.Object cloneObj;
            Transform trans = null;
            RectTransform rectTransform = null;

            UnityEngine.Object tempObj = (UnityEngine.Object)obj;
            if (objName != string.Empty)
            {
                // Pool names follow the keys used by removeFromParent, so "ccNode" retrieves
                // objects that were parked under any "ccNode…" name.
                cloneObj = ObjectPool.getInstance()[objName];
                cloneObj.name = objName;
            }
            else
            {
                cloneObj = GameObject.Instantiate(tempObj);
                cloneObj.name = tempObj.name;
            }


            GameObject go = cloneObj as GameObject;
            if (isClone && go != null)
            {
                trans = go.transform;
                trans.localEulerAngles = new Vector3(0, 0, 0);
                trans.localScale = new Vector3(1, 1, 1);
                trans.localPosition = new Vector3(0, 0, 0);
                rectTransform = trans as RectTransform;

                if (rectTransform != null)
                {
                    rectTransform.anchoredPosition = new Vector2(0, 0);
                }
            }
            return cloneObj as T;
        }

        /// <summary>
        /// Destroys the object immediately rather than at the end of the frame, so later code in
        /// the same frame sees it as gone.
        /// </summary>
        public static void destroy(this UnityEngine.Object obj)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
        #endregion
    }
}
