/*
 * Parents one GameObject under another and places it at an offset worked out from a sprite
 * alignment and the size of the parent's sprite texture.
 */
using UnityEngine;

namespace LanvoRix {
    static public class Extensions {

        public static void AttachChildTransform(this GameObject parent, GameObject child, SpriteAlignment alignment = SpriteAlignment.Custom) {

            child.transform.parent = parent.transform;


            // The offset starts at the parent's origin, moved back 0.0001 on z. Every alignment
            // keeps that z. Custom alignment, or a parent with no SpriteRenderer, keeps this
            // offset unchanged.
            Vector3 transformDelta = new Vector3(0, 0, -0.0001f);

            SpriteRenderer spriteRenderer = parent.GetComponent<SpriteRenderer>();

            if (spriteRenderer != null) {
                // For a texture 64 wide, right alignments give x = 32 and left alignments give x =
                // -32. Centre columns leave x at 0.
                if (alignment == SpriteAlignment.BottomRight || alignment == SpriteAlignment.RightCenter || alignment == SpriteAlignment.TopRight)
                    transformDelta.x = 0.5f * spriteRenderer.sprite.texture.width;

                if (alignment == SpriteAlignment.BottomLeft || alignment == SpriteAlignment.LeftCenter || alignment == SpriteAlignment.TopLeft)
                    transformDelta.x = -0.5f * spriteRenderer.sprite.texture.width;

                // Top alignments raise y by the full texture height. Middle rows raise it by half.
                // Bottom rows keep y at 0.
                if (alignment == SpriteAlignment.TopRight || alignment == SpriteAlignment.TopCenter || alignment == SpriteAlignment.TopLeft)
                    transformDelta.y = spriteRenderer.sprite.texture.height;

                if (alignment == SpriteAlignment.LeftCenter || alignment == SpriteAlignment.Center || alignment == SpriteAlignment.RightCenter)
                    transformDelta.y = 0.5f * spriteRenderer.sprite.texture.height;
            }

            // This runs after parenting, so the offset is relative to the parent.
            child.transform.localPosition = transformDelta;
        }
    }
}
