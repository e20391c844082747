/*
 * Shows one icon above a grid tile, chosen from named requests that each carry a prefab, a
 * priority and an optional click action. SetIcon and RemoveIcon edit the iconInfos dictionary and
 * call RefreshCurrentIcon only when the shown icon could change. RefreshCurrentIcon picks the
 * highest priority, instantiates the prefab as a child placed over the tile's renderer, and wires
 * the action to the icon's Clickable. currentIconInfo and _icon together track what is on screen,
 * while the GridTile on the same object supplies mirroring, placement and the HiddenEvent that
 * toggles the icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix
{
    public class GridTileIcon : MonoBehaviour {
        public const int HighestPriority = 1000;
        public const int HighPriority = 100;
        public const int NormalPriority = 0;
        public const int LowPriority = -100;
        public const int LowestPriority = -1000;

        /// <summary>
        /// Holds one request per key; ManageOwnHiddenState keeps the tile's hidden-state changes
        /// away from this icon.
        /// </summary>
        protected class IconInfo
        {
            public string Key;
            public GameObject Prefab;
            public int Priority;
            public Clickable.ClickAction Action;
            public CIGEnums.BuildingIcon IconType;
            public bool ManageOwnHiddenState;

            public IconInfo(string key, CIGEnums.BuildingIcon iconType, GameObject prefab, int priority, Clickable.ClickAction action, bool manageOwnHiddenState)
            {
                Key = key;
                IconType = iconType;
                Prefab = prefab;
                Priority = priority;
                Action = action;
                ManageOwnHiddenState = manageOwnHiddenState;
            }
        }

        /// <summary>
        /// Returns the existing component or adds one; adding runs Awake, which needs a GridTile on
        /// the same GameObject.
        /// </summary>
        public static GridTileIcon Instance(GameObject gameObject)
        {
            GridTileIcon gridTileIcon = gameObject.GetComponent<GridTileIcon>();
            if (gridTileIcon == null)
            {
                gridTileIcon = gameObject.AddComponent<GridTileIcon>();
            }
            return gridTileIcon;
        }

        public static GridTileIcon Instance(Component component)
        {
            return Instance(component.gameObject);
        }

        /// <summary>
        /// Holds all requests by key. The winner is cached in currentIconInfo, which is non-null
        /// whenever this dictionary holds an entry, because the first SetIcon always refreshes and
        /// removing the shown entry refreshes again.
        /// </summary>
        protected Dictionary<string, IconInfo> iconInfos = new Dictionary<string, IconInfo>();

        protected GameObject _icon;
        private SpriteRenderer _iconRenderer;
        private Collider2D _iconCollider2D;
        protected IconInfo currentIconInfo;

        private GridTile _tile;
        private Renderer _renderer;

        protected virtual void Awake()
        {
            _tile = GetComponent<GridTile>();
            _renderer = GetComponent<Renderer>();

            // Needs a GridTile on this GameObject, or _tile is null at this point.
            _tile.HiddenEvent += OnGridTileHiddenChanged;
        }

        protected virtual void Start()
        {
        }

        private void OnDestroy()
        {
            // Unsubscribes so the tile no longer calls into this destroyed component.
            _tile.HiddenEvent -= OnGridTileHiddenChanged;
        }

        public virtual void SetIcon(string key, CIGEnums.BuildingIcon iconType, GameObject prefab, int priority)
        {
            SetIcon(key, iconType, prefab, priority, null);
        }

        public virtual void SetIcon(string key, CIGEnums.BuildingIcon iconType, GameObject prefab, int priority, Clickable.ClickAction action)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key can't be null or empty.", "key");
            }

            bool refresh = false;
            IconInfo iconInfo;
            if (iconInfos.TryGetValue(key, out iconInfo))
            {
                // A change to iconType alone is ignored: the stored type and ManageOwnHiddenState
                // stay as they were on the first call for this key.
                if (prefab != iconInfo.Prefab || priority != iconInfo.Priority
                    || action != iconInfo.Action)
                {
                    // Refresh when the changed entry is the one shown, since it may have dropped,
                    // or when it can now match or beat the shown one. The entry is replaced, so
                    // the shown one still tells which prefab and action are on screen.
                    refresh = currentIconInfo == iconInfo || priority >= currentIconInfo.Priority;
                    iconInfos[key] = new IconInfo(key, iconInfo.IconType, prefab, priority, action, iconInfo.ManageOwnHiddenState);
                }
            }
            else
            {
                // ManageOwnHiddenState is fixed when the key is first added, from whether a
                // CashProfitIcon sits on this GameObject.
                iconInfo = new IconInfo(key, iconType, prefab, priority, action, GetComponent<CashProfitIcon>() != null);
                iconInfos[key] = iconInfo;

                // For example, with a shown priority of 0, a new key at 100 or at 0 triggers a
                // refresh, while one at -100 is stored without changing the icon.
                refresh = (currentIconInfo == null) || priority >= currentIconInfo.Priority;
            }

            if (refresh)
            {
                RefreshCurrentIcon();
            }
        }

        public virtual void RemoveIcon(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key can't be null or empty.", "key");
            }

            // Removing a key that is absent or not shown leaves the icon as it is; only losing the
            // shown entry forces a new winner.
            if (iconInfos.Remove(key) && currentIconInfo != null && key.Equals(currentIconInfo.Key))
            {
                RefreshCurrentIcon();
            }
        }

        protected virtual void RefreshCurrentIcon()
        {
            // The strict comparison means that among equal priorities, the first entry the
            // dictionary enumerates wins. Dictionary order is not specified, so ties have no
            // dependable winner.
            IconInfo nextIconInfo = null;
            foreach (IconInfo iconInfo in iconInfos.Values)
            {
                if (nextIconInfo == null || iconInfo.Priority > nextIconInfo.Priority)
                {
                    // 새로운 최우선순위를 찾음.
                    nextIconInfo = iconInfo;
                }
                else if (iconInfo.Priority == nextIconInfo.Priority)
                {
                    // For example, priorities 100, 0, 0 in that order log nothing, since the zeros
                    // never equal the best so far, while 0, 0 logs once.
                    Debug.LogWarning("Multiple icons with the same priority are set on tile " + _tile);
                }
            }

            // When the winner changes but shares the same prefab, the existing icon object is kept
            // and runs the new winner's action when tapped.
            if (nextIconInfo != currentIconInfo)
            {
                // With no entries left, the icon object is removed and currentIconInfo becomes
                // null below.
                if (nextIconInfo == null)
                {
                    DestroyCurrentIcon();
                }
                else if ((currentIconInfo == null && nextIconInfo.Prefab != null) || (currentIconInfo != null && nextIconInfo.Prefab != currentIconInfo.Prefab))
                {
                    // Reached when the prefab differs from the shown one or nothing was shown. A
                    // null prefab creates no object, but the entry still becomes current.
                    DestroyCurrentIcon();

                    if (nextIconInfo.Prefab != null)
                    {
                        // A fresh instance has no handlers, so only the winner's action is
                        // attached.
                        _icon = UnityEngine.Object.Instantiate(nextIconInfo.Prefab);
                        _iconRenderer = _icon.GetComponent<SpriteRenderer>();
                        if (_iconRenderer != null)
                        {
                            // Mirroring is copied once here, so later changes to Mirrored do not
                            // reach an existing icon.
                            _iconRenderer.flipX = _tile.Mirrored;
                        }
                        _iconCollider2D = _icon.GetComponent<Collider2D>();
                        // Passing false keeps the prefab's local transform under the tile; the
                        // position is set again just below.
                        _icon.transform.SetParent(transform, false);
                        if (nextIconInfo.Action != null)
                        {
                            Clickable.Instance(_icon).OnClickEvent += nextIconInfo.Action;
                        }
                        if (_renderer == null)
                        {
                            _icon.transform.localPosition = Vector3.zero;
                        }
                        else
                        {
                            // Uses the world position at the top centre of the tile's render
                            // bounds, so the icon sits above the sprite.
                            Bounds bounds = _renderer.bounds;
                            Vector3 pos = bounds.center;
                            pos.y = bounds.max.y;
                            if (_tile != null)
                            {
                                GridElement element = _tile.Element;
                                if (element != null)
                                {
                                    IsometricGrid grid = element.Grid;
                                    // Shifts z by half of the grid's near-to-far depth range
                                    // divided by u+v. This happens only when the tile's index
                                    // resolves to an element of a grid.
                                    pos.z += (grid.zNear - grid.zFar) / (grid.Size.u + grid.Size.v) * 0.5f;
                                }
                            }
                            _icon.transform.position = pos;
                        }

                        // SetIcon 시점에 Hidden일 경우 이벤트가 불리지 않았을 수 있기 때문에 일괄적으로 만들면서 체크
                        if (_tile != null && _tile.Hidden)
                        {
                            if (_iconRenderer != null)
                            {
                                _iconRenderer.enabled = false;
                            }
                            if (_iconCollider2D != null)
                            {
                                _iconCollider2D.enabled = false;
                            }
                        }
                    }
                }
                else if (_icon != null && nextIconInfo.Action != currentIconInfo.Action)
                {
                    // With the same prefab but a different action, the existing object is kept and
                    // its click handler is swapped, so only the new winner's action runs.
                    Clickable clickable = Clickable.Instance(_icon);
                    clickable.OnClickEvent -= currentIconInfo.Action;
                    clickable.OnClickEvent += nextIconInfo.Action;
                }

                // Updated in every branch, including when a null prefab leaves no object on
                // screen.
                currentIconInfo = nextIconInfo;
            }
        }

        protected virtual void DestroyCurrentIcon()
        {
            if (_icon != null)
            {
                // Unity defers Destroy to the end of the frame, so the references are cleared at
                // once and no other method reuses the dying object.
                UnityEngine.Object.Destroy(_icon);
                _icon = null;
                _iconRenderer = null;
                _iconCollider2D = null;
            }
        }

        protected virtual void OnGridTileHiddenChanged(bool hidden)
        {
            bool enabled = !hidden;
            // Icons that manage their own hidden state are left alone. currentIconInfo is non-null
            // here because _icon exists only while an entry is current.
            if (_icon != null && !currentIconInfo.ManageOwnHiddenState)
            {
                if (_iconRenderer != null)
                {
                    _iconRenderer.enabled = enabled;
                }
                if (_iconCollider2D != null)
                {
                    _iconCollider2D.enabled = enabled;
                }
            }
        }
    }
}
