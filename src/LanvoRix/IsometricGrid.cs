/*
 * Defines grid value types and an IsometricGrid that builds a cell array from a comma-separated
 * text asset, maps cells to isometric positions and depths, and tracks placed tiles. A tile is
 * keyed by its index, its largest-u and largest-v corner, and its footprint extends toward smaller
 * u and v. Adding, removing and moving tiles update both the cell array and the tiles dictionary.
 * Unless deserializing is set, these changes also make the grid's Serializing save a map from
 * "u,v" keys to prefab names, prefixed with "!" when the tile is mirrored. OnDeserialize rebuilds
 * tiles from that map through the island's Builder and then fires GridDeserializedEvent.
 */
using System.Collections.Generic;
using System.Collections;
using System;

using UnityEngine;
using IXBERO.Core;
using IXBERO.Storage;

namespace LanvoRix
{
	/// <summary>
	/// Extent in cells along u and v, used both for the whole grid and for a tile's footprint.
	/// </summary>
	[Serializable]
	public struct GridSize
	{
		public int u, v;

		public GridSize(int u, int v)
		{
			this.u = u;
			this.v = v;
		}

		public override string ToString()
		{
			return string.Format("({0}x{1})", this.u, this.v);
		}
	}

	/// <summary>
	/// Integer cell coordinate: any negative component marks it invalid, and equality compares both
	/// components.
	/// </summary>
	public struct GridIndex
	{
		public int u, v;

		public static GridIndex invalid
		{
			get
			{
				return new GridIndex(-1, -1);
			}
		}

		public GridIndex(int u, int v)
		{
			this.u = u;
			this.v = v;
		}

		public GridIndex(GridPoint point)
		{
			// Mathf.RoundToInt sends halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
			this.u = Mathf.RoundToInt(point.u);
			this.v = Mathf.RoundToInt(point.v);
		}

		public bool isInvalid
		{
			get
			{
				return this.u < 0 || this.v < 0;
			}
		}

		public override string ToString()
		{
			return string.Format("({0},{1})", this.u, this.v);
		}

		public override int GetHashCode()
		{
			// Cells with u below 1000 hash apart, for example (3,2) gives 2003; a clash such as
			// (1000,0) with (0,1) slows lookup but leaves equality intact.
			return this.u + 1000 * this.v;
		}

		public override bool Equals(object obj)
		{
			if (obj is GridIndex)
			{
				GridIndex tmp = (GridIndex)obj;
				return tmp.u == this.u && tmp.v == this.v;
			}
			else
			{
				// For any other type, ValueType.Equals returns false.
				return base.Equals(obj);
			}
		}
	}

	/// <summary>
	/// Continuous position in cell units, for distances and directions between cells.
	/// </summary>
	public struct GridPoint
	{
		public float u, v;

		public GridPoint(float u, float v)
		{
			this.u = u;
			this.v = v;
		}

		public GridPoint(GridIndex index)
		{
			this.u = index.u;
			this.v = index.v;
		}

		public GridPoint(GridPoint point)
		{
			this.u = point.u;
			this.v = point.v;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", this.u, this.v);
		}

		public float DistanceTo(GridPoint other)
		{
			return Mathf.Sqrt(
				(this.u - other.u) * (this.u - other.u) +
				(this.v - other.v) * (this.v - other.v)
				);
		}

		public static GridPoint operator -(GridPoint left, GridPoint right)
		{
			return new GridPoint(left.u - right.u, left.v - right.v);
		}
		public static GridPoint operator +(GridPoint left, GridPoint right)
		{
			return new GridPoint(left.u + right.u, left.v + right.v);
		}
		public GridPoint normalized
		{
			get
			{
				// The small addend avoids division by zero for (0,0); for (3,4), n is 5.00005, so
				// the result is a little shorter than unit length.
				var n = Mathf.Sqrt( this.u*this.u + this.v*this.v ) + 0.00005f;  //div 0 issue
				
				return new GridPoint( this.u/n, this.v/n );
			}
		}

		public GridPoint times(float mag)
		{
			return new GridPoint( this.u*mag, this.v*mag );
		}

		public static GridPoint GetRandom(float urange, float vrange)
		{
			// Each component is drawn uniformly from the range -range to +range.
			return new GridPoint(UnityEngine.Random.Range(-urange, urange), UnityEngine.Random.Range(-vrange, vrange));
		}

		
	}

	[RequireComponent(typeof(Serializing))]
	public class IsometricGrid : MonoBehaviour
	{
		public int sizeU = 100;
		public int sizeV = 100;
		/// <summary>
		/// On-screen width and height of one cell's diamond; the projection and its inverse below
		/// both use it.
		/// </summary>
		public Vector2 elementSize = new Vector2(100, 50);
		public float zNear = -2;
		public float zFar = -1;
		public float zRoadOffset = 1;

		public TextAsset elementTypes;
		public bool readOnlyGrid = false;
		public ReadOnlyWrapper readOnlyWapper;

		public IsometricIsland island = null;

		public Serializing serializing = null;
		public GridOverlay overlay = null;

		protected GridSize size;
		/// <summary>
		/// One element per cell; every cell under a multi-cell tile refers to the same GridTile.
		/// </summary>
		protected GridElement[,] elements;
		/// <summary>
		/// Placed tiles keyed by their anchor index, which is the largest u and v of the footprint.
		/// </summary>
		protected Dictionary<GridIndex, GridTile> tiles;
		/// <summary>
		/// Entry t is true when at least one cell was read with type t.
		/// </summary>
		protected bool[] _availableElementTypes;
		/// <summary>
		/// While set, tile changes do not trigger a grid save, so a bulk rebuild or import saves at
		/// most once.
		/// </summary>
		protected bool deserializing;

		public delegate void GridDeserializedEventHandler(UnityEngine.Object sender);
		public event GridDeserializedEventHandler GridDeserializedEvent;

		protected virtual void FireGridDeserializedEvent(UnityEngine.Object sender)
		{
			if (this.GridDeserializedEvent != null)
			{
				this.GridDeserializedEvent(sender);
			}
		}

		/// <summary>
		/// Line v of the text gives row v, and comma-separated entry u gives cell (u,v). A missing
		/// line, a missing entry or an unparsable entry leaves that cell at type 0 and is logged.
		/// </summary>
		void Awake()
		{
			if (this.sizeU <= 0 || this.sizeV <= 0)
			{
				throw new System.ArgumentException("Grid size must be positive integers", (this.Size.u <= 0) ? "sizeU" : "sizeV");
			}

			if (this.readOnlyGrid && this.readOnlyWapper == null)
			{
				Debug.LogError("The grid " + this.gameObject.name + " is marked read only but does not have a readonly building wapper!");
			}

			this.size = new GridSize(this.sizeU, this.sizeV);
			this.elements = new GridElement[size.u, size.v];
			this.tiles = new Dictionary<GridIndex, GridTile>();
			this.deserializing = false;

			List<bool> foundTypes = new List<bool>();
			GridIndex index;
			string[] typeLines = new string[0];

			if (this.elementTypes != null)
			{
				typeLines = this.elementTypes.text.Split('\n');
			}
			else
			{
				Debug.LogWarning("elementTypes is null!");
			}

			for (index.v = 0; index.v < size.v; index.v++)
			{
				string[] types = new string[0];

				if (index.v < typeLines.Length)
				{
					types = typeLines[index.v].Split(',');
				}
				else
				{
					Debug.LogWarning(string.Format("index.v ({0}) >= typeLines.Length ({1})", index.v, typeLines.Length));
				}

				for (index.u = 0; index.u < size.u; index.u++)
				{
					int type = 0;
					if (index.u < types.Length)
					{
						try
						{
							type = int.Parse(types[index.u].Trim());
						}
						catch (Exception ex)
						{
							Debug.LogError(string.Format("Unable to parse '{0}' at {1},{2} on {3}: {4}", types[index.u], index.u, index.v, island.name, ex.StackTrace));
						}
					}
					else
					{
						Debug.LogWarning(string.Format("[index.v ({0})] index.u ({1}) >= types.Length ({2})", index.v, index.u, types.Length));
					}
					GridElement elem = new GridElement(this, index, type);
					this.elements[index.u, index.v] = elem;
					// Grows the list so that index type exists; type 3 in a one-entry list adds
					// three entries.
					while (foundTypes.Count <= type)
					{
						foundTypes.Add(false);
					}
					foundTypes[type] = true;
				}
			}

			this._availableElementTypes = foundTypes.ToArray();
		}

		private void OnSerialize(Dictionary<string, object> values)
		{
			if (this.readOnlyGrid)
				return;

			GameObjectManager gom = SingletonMonobehaviour<GameObjectManager>.Instance;
			if (gom == null)
			{
				Debug.LogError("Cannot serialize grid without GameObjectManager.");
				return;
			}

			// The map is rebuilt from scratch so that removed tiles drop out of the save.
			values.Clear();

			foreach (GridTile tile in this.tiles.Values)
			{
				// Only tiles named after a prefab known to GameObjectManager are saved.
				if (gom.HavePrefabWithName(tile.name))
				{
					string tileKey = string.Format("{0},{1}", tile.Index.u, tile.Index.v);
					string tileType = tile.name;
					if (tile.Mirrored)
					{
						tileType = "!" + tileType;
					}
					values[tileKey] = tileType;
				}
			}
		}

		private GameObject createReadOnlyPrefab(GameObject buildingPrefab)
		{
			// Roads are used as they are; any other prefab is wrapped by the shared wrapper, whose
			// own GameObject is returned in place of the prefab.
			if(buildingPrefab.GetComponent<Road>() != null)
			{
				return buildingPrefab;
			}

			readOnlyWapper.WrapAround(buildingPrefab);
			return readOnlyWapper.gameObject;
		}

		private void OnDeserialize(Dictionary<string, object> values)
		{
			GameObjectManager gom = SingletonMonobehaviour<GameObjectManager>.Instance;
			if (gom == null)
			{
				Debug.LogError("Cannot deserialize grid without GameObjectManager.");
				return;
			}

			this.deserializing = true;

			Builder builder = this.island.builder;
			foreach (KeyValuePair<string, object> kvp in values)
			{
				bool mirrored = false;
				string tileType = ((string)kvp.Value);

				if (tileType.StartsWith("!"))
				{
					mirrored = true;
					tileType = tileType.Substring(1);
				}

				if (gom.HavePrefabWithName(tileType))
				{
					// Keys are "u,v" as written by OnSerialize.
					string[] split = kvp.Key.Split(',');
					GridIndex index = new GridIndex(int.Parse(split[0]), int.Parse(split[1]));

					if (index.isInvalid)
					{
						Debug.LogWarning(string.Format("Grid entry {0} => {1} has invalid index.", kvp.Key, kvp.Value));
						continue;
					}

					GameObject prefab = gom.GetPrefabWithName(tileType);

					if (readOnlyGrid)
					{
						prefab = createReadOnlyPrefab(prefab);
					}

					// The tile's own saved state is loaded only when BuildAt reports success,
					// reading the new tile from tiles at this index.
					if (builder.BuildAt(prefab, index, mirrored, true))
					{
						Serializing tileSerializer = this.tiles[index].GetComponent<Serializing>();
						if (tileSerializer != null)
						{
							tileSerializer.Deserialize();
						}
					}
				}
				else if (tileType == "surfingSchool" || tileType == "jungle" || tileType == "swamp")
				{
					// Legacy building names are ignored.
				}
				else
				{
					Debug.LogWarning(string.Format("GameObjectManager does not have prefab with name {0}.", tileType));
				}
			}

			this.deserializing = false;
			FireGridDeserializedEvent(this);
		}

		protected void OnDeserialized()
		{
			this.island.BroadcastMessage("OnGridDeserialized", SendMessageOptions.DontRequireReceiver);
		}

		protected string GetKeyForIndex(GridIndex index)
		{
			// With StorageKey "grid" and index (3,4), the key is "grid_Tile(3,4)".
			return string.Format(this.serializing.StorageKey + "_Tile{0}", index.ToString());
		}

		public bool[] AvailableElementTypes
		{
			get
			{
				return this._availableElementTypes;
			}
		}

		public GridSize Size
		{
			get
			{
				return new GridSize(sizeU, sizeV);
			}
		}

		public GridElement this[int u, int v]
		{
			get
			{
				return this.elements[u, v];
			}
		}

		public GridElement this[GridIndex index]
		{
			get
			{
				return this.elements[index.u, index.v];
			}
		}

		public GridOverlay Overlay
		{
			get
			{
				return this.overlay;
			}
		}

		public ICollection<GridTile> Tiles
		{
			get
			{
				return this.tiles.Values;
			}
		}

		public void StartImport()
		{
			this.deserializing = true;
		}

		public GridIndex ConvertIslandCoordinateToGridIndex(Vector2 islandCoordinate)
		{
			GridIndex index = new GridIndex();
			var origin = this.transform.position;

			// Inverts the isometric projection relative to the grid's transform. Both axes divide
			// by elementSize.y after halving the x offset. With origin (0,0), elementSize (100,50)
			// and point (0,-75), u is floor(75/50) = 1 and v is also 1. A result outside the grid
			// returns GridIndex.invalid.
			float tmp = origin.y - islandCoordinate.y + 0.5f * (islandCoordinate.x - origin.x);
			index.u = Mathf.FloorToInt(tmp / this.elementSize.y);
			if (index.u < 0 || index.u >= this.size.u)
			{
				return GridIndex.invalid;
			}

			tmp = origin.y - islandCoordinate.y - 0.5f * (islandCoordinate.x - origin.x);
			index.v = Mathf.FloorToInt(tmp / this.elementSize.y);
			if (index.v < 0 || index.v >= this.size.v)
			{
				return GridIndex.invalid;
			}

			return index;
		}

		public void FinishImport()
		{
			this.deserializing = false;
			this.serializing.Serialize();
		}

		public Vector2 GetPositionForGridPoint(GridPoint point)
		{
			// Gives a position relative to the grid origin. With elementSize (100,50), the point
			// (2,1) maps to (50, -75).
			return new Vector2(
				(point.u - point.v) * this.elementSize.x * 0.5f,
				(point.u + point.v) * this.elementSize.y * -0.5f
				);
		}

		public float GetZForGridIndex(GridIndex index)
		{
			return GetZForGridPoint(new GridPoint(index));
		}

		public float GetZForGridPoint(GridPoint point)
		{
			// The division is done in float. On a 100x100 grid, the point (50,50) gives 0.5, so
			// with zFar -1 and zNear -2 the depth is -1.5. A larger u+v, which is lower on screen,
			// moves the depth toward zNear.
			float zValue = (point.u + point.v) / (this.size.u + this.size.v);
			zValue = this.zFar + (this.zNear - this.zFar) * zValue;

			return zValue;
		}

		public bool CanSerialize(GridTile tile)
		{
			GameObjectManager gom = SingletonMonobehaviour<GameObjectManager>.Instance;
			return gom.HavePrefabWithName(tile.name);
		}

		public void AddTileAt(GridTile tile, GridIndex index, bool serialize)
		{
			int meV = index.v;
			// The loop does no bounds check, so the footprint must fit on the grid. A 2x3 tile at
			// (5,5) fills u 4..5 and v 3..5.
			int loV = meV - tile.CurrentSize.v;

			for (int v = meV; v > loV; v--)
			{
				int meU = index.u;
				int loU = meU - tile.CurrentSize.u;

				for (int u = meU; u > loU; u--)
				{
					this.elements[u, v].Tile = tile;
				}
			}

			if (serialize)
			{
				Serializing tileSerializer = tile.GetComponent<Serializing>();
				if (tileSerializer != null)
				{
					// Each tile gets its own storage key derived from its index, so its state is
					// saved apart from the grid map.
					tileSerializer.StorageLifecycle = StorageLifecycle.Game;
					tileSerializer.StorageKey = this.GetKeyForIndex(index);
				}
			}

			this.tiles[index] = tile;

			if (serialize && !this.deserializing && this.serializing != null && CanSerialize(tile))
			{
				this.serializing.Serialize();
			}
		}

		public void RemoveAtIndex(GridIndex index, GridSize size, bool serialize)
		{
			if (!this.tiles.ContainsKey(index))
			{
				Debug.LogWarning(string.Format("Tile does not exist at {0}.", index));
				return;
			}

			int meV = index.v;
			int loV = meV - size.v;

			for (int v = meV; v > loV; v--)
			{
				int meU = index.u;
				int loU = meU - size.u;

				for (int u = meU; u > loU; u--)
				{
					this.elements[u, v].Tile = null;
				}
			}

			GridTile tile = this.tiles[index];
			if (serialize)
			{
				Serializing tileSerializer = tile.GetComponent<Serializing>();
				if (tileSerializer != null)
				{
					// With serialize set, the tile's own stored state is deleted along with it.
					tileSerializer.Delete();
				}
			}

			this.tiles.Remove(index);

			if (serialize && !this.deserializing && this.serializing != null && CanSerialize(tile))
			{
				this.serializing.Serialize();
			}
		}

		/// <summary>
		/// Expects tile.Index to already hold the new position. The old cells are cleared only when
		/// oldIndex is still registered in tiles. A new footprint past the grid's edge is refused:
		/// the tile stays at oldIndex.
		/// </summary>
		public void MoveTileFrom(GridTile tile, GridIndex oldIndex, bool serialize)
		{
			// A footprint that does not fit is refused by restoring tile.Index to oldIndex.
			if (!this.IsWithinBounds(tile.Index, tile.CurrentSize))
			{
				tile.Index = oldIndex;
				return;
			}

			int notMatchCount = 0;
			if (this.tiles.ContainsKey(oldIndex))
			{
				int meV = oldIndex.v;
				int loV = meV - tile.CurrentSize.v;
				for (int v = meV; v > loV; v--)
				{
					int meU = oldIndex.u;
					int loU = meU - tile.CurrentSize.u;
					for (int u = meU; u > loU; u--)
					{
						GridElement elem = this.elements[u, v];
						// Counts cells of the old footprint that held a different tile or none;
						// they are cleared anyway.
						if (elem.Tile != tile)
						{
							notMatchCount++;
						}
						elem.Tile = null;
					}
				}

				this.tiles.Remove(oldIndex);
			}

			if (notMatchCount > 0)
			{
				Debug.LogWarning(string.Format("While moving {0} from {1} to {2}, notMatchCount is {3}.", tile.name, oldIndex, tile.Index, notMatchCount));
			}

			{
				int meV = tile.Index.v;
				int loV = meV - tile.CurrentSize.v;

				for (int v = meV; v > loV; v--)
				{
					int meU = tile.Index.u;
					int loU = meU - tile.CurrentSize.u;

					for (int u = meU; u > loU; u--)
					{
						if (u < 0 || u >= this.size.u || v < 0 || v >= this.size.v)
						{
							Debug.LogWarning(string.Format("While moving {0} from {1} to {2}, ({3},{4}) is oob.", tile.name, oldIndex, tile.Index, u, v));
						}
						this.elements[u, v].Tile = tile;
					}
				}
			}

			if (serialize)
			{
				Serializing tileSerializer = tile.GetComponent<Serializing>();
				if (tileSerializer != null)
				{
					// Moves the tile's stored state to the key of its new index.
					tileSerializer.Rename(this.GetKeyForIndex(tile.Index));
				}
			}

			// Any tile already anchored at the new index is replaced in tiles; only a warning is
			// logged.
			if (this.tiles.ContainsKey(tile.Index))
			{
				Debug.LogWarning(string.Format("While moving {0} from {1} to {2}, tile.index already exists in this.tiles.", tile.name, oldIndex, tile.Index));
			}
			this.tiles[tile.Index] = tile;

			if (serialize && !this.deserializing && this.serializing != null && CanSerialize(tile))
			{
				this.serializing.Serialize();
			}
		}

		/// <summary>
		/// Returns the first occupied cell's tile in the footprint, scanning from the anchor toward
		/// smaller v and u, or null when the whole area is free.
		/// </summary>
		public GridTile FindTileAt(GridIndex index, GridSize size)
		{
			int meV = index.v;
			int loV = meV - size.v;

			for (int v = meV; v > loV; v--)
			{
				int meU = index.u;
				int loU = meU - size.u;

				for (int u = meU; u > loU; u--)
				{
					GridElement elem = this.elements[u, v];
					if (elem.Tile != null)
					{
						return elem.Tile;
					}
				}
			}

			return null;
		}

		public IEnumerator<GridTile> GetTileEnumerator()
		{
			return this.tiles.Values.GetEnumerator();
		}

		public List<GridTile> GetNeighbourTiles(GridTile tile)
		{
			GridIndex origin = tile.Index;
			GridSize size = tile.CurrentSize;

			var neighbours = new List<GridTile > ();

			// First checks the columns just past each u side (u+1 and u-size.u) along the
			// footprint's v range, then the rows just past each v side. Corners are skipped, and a
			// tile that touches along several cells is added once per cell. For a 2x2 tile at
			// (5,5), these are columns 6 and 3 for v 5..4, then rows 6 and 3 for u 5..4.
			for (var v = origin.v; v > origin.v-size.v; v--)  // as grids can be rectangle
			{
				foreach (var u in new[] { origin.u+1 , origin.u-size.u } )
				{
					var index = new GridIndex(u,v);

					if (this.IsWithinBounds(index))
					{
						GridElement elem = this.elements[u, v];
						if (elem.Tile != null)
						{
							neighbours.Add(elem.Tile);
						}
					}
				}
			}

			for (var u = origin.u; u > origin.u-size.u; u--)
			{
				foreach (var v in new[] { origin.v+1 , origin.v-size.v } )
				{
					var index = new GridIndex(u,v);

					if (this.IsWithinBounds(index))
					{
						GridElement elem = this.elements[u, v];
						if (elem.Tile != null)
						{
							neighbours.Add(elem.Tile);
						}
					}
				}
			}

			return neighbours; 
		}

		public bool IsWithinBounds(GridIndex index)
		{
			// Negative components are rejected through isInvalid.
			return 
				(!index.isInvalid) &&
				(index.u < Size.u) && (index.v < Size.v);
		}

		public bool IsWithinBounds(int u, int v)
		{
			return u >= 0 && v >= 0 && u < Size.u && v < Size.v;
		}

		/// <summary>
		/// The whole footprint of that size, with its largest corner at index, lies on the grid.
		/// </summary>
		public bool IsWithinBounds(GridIndex index, GridSize size)
		{
			// Checks the anchor and the opposite corner: a 3x2 footprint at (1,4) reaches (-1,3)
			// and fails.
			return this.IsWithinBounds(index) && this.IsWithinBounds(index.u - size.u + 1, index.v - size.v + 1);
		}
	}
}
