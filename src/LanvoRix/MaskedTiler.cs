/*
 * Fills a grid with copies of this object's sprite, laid out by a text mask, once at Start. Each
 * line of the mask is a row and each character a column. Characters found in maskChars leave a
 * cell empty; any other character places a copy at the object's position offset by the column and
 * row steps. The copies have their scripts stripped and are parented to the original only after
 * all of them exist. The original's renderer stays visible unless the top-left cell is masked.
 */
using UnityEngine;
using System;
using System.Collections;

namespace LanvoRix
{
    public class MaskedTiler : MonoBehaviour
    {
        /// <summary>
        /// Negates the step, so columns run toward -x; reverseY does the same for rows, which
        /// otherwise go up in y as lines advance.
        /// </summary>
        public bool reverseX = false;
        public bool reverseY = false;
        public bool doNotCopyScripts = true;
        public TextAsset mask;
        /// <summary>
        /// A value of zero or less falls back to the sprite's bounds size on that axis.
        /// </summary>
        public float overrideStepX = -1.0f;
        public float overrideStepY = -1.0f;
        public string maskChars = ".";

        void Start()
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                throw new InvalidOperationException("Can't tile this game object because it has no SpriteRenderer.");
            }

            Sprite sprite = spriteRenderer.sprite;
            if (sprite == null)
            {
                throw new InvalidOperationException("Can't tile this game object because its SpriteRenderer has no sprite.");
            }

            GameObject go = this.gameObject;
            string name = go.name;
            // This component's position in the component list, used to remove its counterpart from
            // each clone when the other scripts are kept.
            int index = Array.IndexOf(GetComponents<Component>(), this);

            ArrayList newObjects = new ArrayList();

            Vector3 position = go.transform.position;
            float stepX = overrideStepX > 0.0f ? overrideStepX : sprite.bounds.size.x;
            if (reverseX)
            {
                stepX = -stepX;
            }

            float stepY = overrideStepY > 0.0f ? overrideStepY : sprite.bounds.size.y;
            if (reverseY)
            {
                stepY = -stepY;
            }

            bool showOriginalObject = true;

            // Without a mask there are no lines, so no copies are made and the original stays
            // visible.
            string[] lines = mask != null ? mask.text.Split('\n') : new string[] { };

            for (int line = 0; line < lines.Length; line++)
            {
                for (int column = 0; column < lines[line].Length; column++)
                {
                    if (maskChars.Contains(lines[line].Substring(column, 1)))
                    {
                        // Cell (0, 0) is where the original sits, so masking it hides the
                        // original. Leaving it unmasked places a copy on top of the original.
                        if (column == 0 && line == 0)
                        {
                            showOriginalObject = false;
                        }
                    }
                    else
                    {
                        GameObject newObject = Instantiate(
                            go,
                            new Vector3(position.x + column * stepX, position.y + line * stepY, position.z),
                            Quaternion.identity);

                        // Removing every MonoBehaviour, including this MaskedTiler, stops the
                        // copies from tiling again. Otherwise only the copied MaskedTiler is
                        // removed.
                        if (doNotCopyScripts)
                        {
                            foreach (MonoBehaviour component in newObject.GetComponents<MonoBehaviour>())
                            {
                                Destroy(component);
                            }
                        }
                        else
                        {
                            Destroy(newObject.GetComponents<Component>()[index]);
                        }

                        newObject.name = name + " (" + column + ", " + line + ")";

                        newObjects.Add(newObject);
                    }
                }
            }

            spriteRenderer.enabled = showOriginalObject;

            // Parenting waits until the loop ends because Instantiate(go) copies go's children,
            // and earlier copies would otherwise be cloned into later ones.
            foreach (object newObject in newObjects)
            {
                ((GameObject)newObject).transform.parent = go.transform;
            }
        }
    }
}
