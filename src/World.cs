/*
 * Keeps a grid of cells for the game map: each cell holds a bit set of GridCode flags and a
 * GridData record with the units, placed game pieces and area-of-effect sources on it, plus a
 * stacked no-troop-zone count. Init sizes the arrays and calls Reset, which marks cells outside
 * the playable band Unplayable and a three-cell ring around it BufferTroopZone. Start, Complete
 * and RemoveObjectBuilding then put an entity into the GamePieces list of every cell its iso box
 * covers, set or clear the matching codes, and recurse into its group objects. Add, Remove and
 * MoveUnit track units cell by cell and register them as receivers with the aoeManager for sources
 * on the same cell. Queries return lists from a tracking pool, often filled through one shared
 * scratch HashSet that drops duplicates, and Update expects every such list to be released before
 * it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class World
{
    /// <summary>
    /// Only builds the list pool and scratch set; the grid arrays do not exist until Init, so every
    /// cell method needs Init to have run first.
    /// </summary>
    public World() {
       m_width = 0;
       m_height = 0;
       m_showDebug = false;

        // Releasing a pooled list calls this, which hands the list back to the pool. The lambda
        // reads m_entityListPool when it runs, not when it is made, so it sees the pool assigned a
        // few lines below.
        Action<ReleasableList<EntityController>> onListRelease = (list) => {
            m_entityListPool.Return(list);
        };
       
        // Each new pooled list starts with room for INITIAL_ENTITY_LIST_SIZE entries and carries
        // the release callback above.
        TrackingPool<ReleasableList<EntityController>>.Allocator entityListAlloc = () => {
            List<EntityController> entityList = new List<EntityController>(INITIAL_ENTITY_LIST_SIZE);
            return new ReleasableList<EntityController>(entityList, onListRelease);
        };

        // Empties a list's contents when the pool resets it, so an entity from an earlier query
        // never leaks into a later result.
        TrackingPool<ReleasableList<EntityController>>.Resetter entityListReset = (list) => {
            list.List.Clear();
        };

        m_entityListPool = new TrackingPool<ReleasableList<EntityController>>(entityListAlloc, entityListReset);
        m_entityListPool.MakeAvailable(NUM_INITIAL_ENTITY_LISTS);

        // Scratch set shared by the area and neighbor queries. Each query fills it, copies it into
        // a pooled list and clears it, so it must be empty when a query starts; the set removes
        // duplicates that arise because a building sits in every cell it covers.
        m_tempHashSet = new HashSet<EntityController>();

        m_gridCodeChangeCount = 0;
    }

    // we can mask grid codes
    [FlagsAttribute]
    public enum GridCode
    {
        Blocked = 1 << 0,               // background tile blocked
        PartialBlocked = 1 << 1,        // background tile partially blocked
        Road = 1 << 2,                  // background tile is a road
        Wall = 1 << 3,                  // background tile is a wall
        StartBuilding = 1 << 4,         // background tile is under a building in process of building
        Expansion = 1 << 5,             // background tile allows for expansion
        Gate = 1 << 6,                  // contains gate
        OpenGate = 1 << 7,              // contains an open gate
        Building = 1 << 8,              // contains building
        NoTroopZone = 1 << 9,           // contains no troop zone
        Unplayable = 1 << 10,           // contains unplayable zone
        PartialExpansion = 1 << 11,
        PartialPosX = 1 << 12,          // partial is a blocking positive x direction
        PartialPosY = 1 << 13,          // partial is a blocking positive y direction
        PartialNegX = 1 << 14,          // partial is a blocking negative x direction
        PartialNegY = 1 << 15,          // partial is a blocking negative y direction
        /// <summary>
        /// Includes PartialBlocked as well as the four direction bits, so clearing this value with
        /// SetCode or SetCodesInArea removes all five at once, as ClearBuilding does.
        /// </summary>
        PartialMask = PartialPosX | PartialPosY | PartialNegX | PartialNegY | PartialBlocked,   // flag that determines if any partial flag is set
        Traced = 1 << 16,               // to be used for tracing, not to be saved, and gets removed when tracing is completed
        BufferTroopZone = 1 << 17,      // troop zone that is not active
        AoeZone = 1 << 18,              // aoe zone
    }

    /// <summary>
    /// Of these public corner constants, Reset reads only TOP_LEFT_X and TOP_LEFT_Y; with
    /// PLAYABLE_OFFSET and BUFFER they fix the playable band at x in [3, 51) and y in [9, 57),
    /// whatever size Init is given.
    /// </summary>
    public const int BOTTOM_LEFT_X = 3;
    public const int BOTTOM_LEFT_Y = 57;
    public const int TOP_LEFT_X = 51;
    public const int TOP_LEFT_Y = 57;
    public const int BOTTOM_RIGHT_X = 3;
    public const int BOTTOM_RIGHT_Y = 9;
    public const int TOP_RIGHT_X = 51;
    public const int TOP_RIGHT_Y = 9;
    public const int PLAYABLE_OFFSET = 9;
    /// <summary>
    /// Width of the buffer ring Reset marks around the playable band, and also the playable band's
    /// lowest x; GameCenterOffset uses it too.
    /// </summary>
    public const int BUFFER = 3;

    private const int NUM_INITIAL_ENTITY_LISTS = 0;
    private const int INITIAL_ENTITY_LIST_SIZE = 40;

    private int m_width;
    private int m_height;
    /// <summary>
    /// Half the grid size. Adding it to a game position, which is centered on zero, gives grid
    /// coordinates: with a width of 60, game x 0 lands on grid x 30.
    /// </summary>
    private Vector3 m_worldOffset;
    /// <summary>
    /// Indexed [x, y]; each int is an OR of GridCode bits for that cell.
    /// </summary>
    private int[,] m_gridCodes;
    private Vector3 m_gameCenterOffset;

    /// <summary>
    /// Per-cell contents. GamePieces gets one entry per placed entity for each cell its box covers;
    /// Units and AoeSources hold entities added cell by cell; NoTroopZoneCount is a running sum of
    /// zone weights.
    /// </summary>
    private struct GridData
    {
        public int NoTroopZoneCount;
        public List<EntityController> GamePieces;
        public List<EntityController> Units;
        public List<EntityController> AoeSources;

        /// <summary>
        /// Creates the three lists the first time a cell is reset and reuses them by clearing
        /// afterwards, so Reset does not reallocate on later calls.
        /// </summary>
        public void Reset()
        {
            if (GamePieces == null)
            {
                GamePieces = new List<EntityController>();
                Units = new List<EntityController>();
                AoeSources = new List<EntityController>();
            }
            else
            {
                GamePieces.Clear();
                Units.Clear();
                AoeSources.Clear();
            }
            NoTroopZoneCount = 0;
        }
    }
    /// <summary>
    /// An array of structs, so methods change a cell through m_gridData[x, y] directly; copying an
    /// element into a local copies the count but still shares the same three lists.
    /// </summary>
    private GridData[,] m_gridData;

    /// <summary>
    /// Cells whose no-troop count is above 0, stored as y * width + x indices from
    /// ConvertXYToIndex.
    /// </summary>
    private List<ushort> m_activeNoTroopCells;

    public bool m_showDebug;
    private TrackingPool<ReleasableList<EntityController>> m_entityListPool;

    private HashSet<EntityController> m_tempHashSet;

    /// <summary>
    /// Bumped by every SetCode call that passes the bounds check and once by each Init and Reset.
    /// </summary>
    int m_gridCodeChangeCount;

    public int Width
    {
        get { return m_width; }
    }

    public int Height
    {
        get { return m_height; }
    }

    /// <summary>
    /// Returns m_worldOffset as a Vector2, so its z is dropped.
    /// </summary>
    public Vector2 WorldOffset
    {
        get { return m_worldOffset; }
    }
    /// <summary>
    /// Set by Init: (-BUFFER, BUFFER, 0), that is (-3, 3, 0), when GlobalVars.DoMapExpansion is on,
    /// and zero otherwise.
    /// </summary>
    public Vector3 GameCenterOffset
    {
        get { return m_gameCenterOffset; }
    }

    /// <summary>
    /// Fixed value that does not follow Init's size; for comparison, Reset's playable band spans 51
    /// - 3 = 48 cells on x and 57 - 9 = 48 on y.
    /// </summary>
    public int GetHalfGameMapSize()
    {
        return 24;
    }

    /// <summary>
    /// Hands out a list from the pool; the caller must release it before the next Update, which
    /// reports any list still out.
    /// </summary>
    public ReleasableList<EntityController> AllocateEntiyList() {
        return m_entityListPool.Acquire();
    }

    /// <summary>
    /// Runs once per update: any list still acquired is logged as an error, then all lists are
    /// taken back by force, so a list held past this call may be reused by another query.
    /// </summary>
    public void Update() {
        if (m_entityListPool.UsedCount != 0) {
            Debug.LogError("Not all EntityLists returned");
        }
        m_entityListPool.ReturnAll();
    }

    /// <summary>
    /// Recomputes the same value Init stores in m_worldOffset, from the current Width and Height.
    /// </summary>
    public Vector3 GetGridWorldOffset()
    {
        return (new Vector3(((float)Width) / 2.0f, ((float)Height) / 2.0f, 0.0f));
    }

    /// <summary>
    /// True if any bit of codeToCheckFor is set, so passing PartialMask tests all five partial bits
    /// at once; no flag reaches the sign bit, so &gt; 0 holds for every set bit.
    /// </summary>
    public static bool CheckCodeBit(int codeBits, World.GridCode codeToCheckFor) {
        return (codeBits & (int)codeToCheckFor) > 0;
    }

    // x,y is the size of the world
	public void Init(int xSize, int ySize)
	{
        // ConvertXYToIndex stores cell indices as ushort, so a grid over 65535 cells, such as 256
        // x 256 = 65536, is logged here but still created.
        if ( (xSize * ySize) > ushort.MaxValue ) {
            DBG.Log("World size is too large, you must increase the data size of the troopzone array from ushort to create worlds this large", DBG.LogSeverity.ERROR);
        }

		m_width = xSize;
		m_height = ySize;
		// New arrays start zeroed, so Init drops every code, unit and piece from any earlier grid.
		m_gridCodes = new int[xSize, ySize];
        ++m_gridCodeChangeCount;

		m_gridData = new GridData[xSize,ySize];
		// Example: Init(60, 66) gives an offset of (30, 33, 0).
		m_worldOffset = new Vector3(((float)m_width / 2.0f), ((float)m_height / 2.0f), 0.0f);

        if (GlobalVars.DoMapExpansion)
            m_gameCenterOffset = new Vector3(-BUFFER, BUFFER, 0.0f);
        else
            m_gameCenterOffset = new Vector3(0.0f,0.0f,0.0f);

        // Capacity for every cell, so the list never grows even if the whole grid becomes a
        // no-troop zone.
        m_activeNoTroopCells = new List<ushort>(m_width * m_height);

        // Reset creates each cell's lists and writes the Unplayable and buffer codes.
        Reset();
	}

	public void Reset()
	{
		// Clears codes and cell contents, then re-marks Unplayable and buffer cells, so it also
		// serves to wipe a grid already in use.
		for (int y = 0; y < m_height; ++y)
		{
			for (int x = 0; x < m_width; ++x)
			{
				m_gridCodes[x, y] = 0;
				m_gridData[x, y].Reset();

                // Code Un-Playable
                if( y < World.PLAYABLE_OFFSET || y >= World.TOP_LEFT_Y || x < World.BUFFER || x >= World.TOP_LEFT_X ) {
                    SetCode(x, y, GridCode.Unplayable, true);

                    // Code Buffer
                    // code left side
                    if( y < World.PLAYABLE_OFFSET && x >= World.BUFFER && x < World.TOP_LEFT_X && y >= (World.PLAYABLE_OFFSET-World.BUFFER) ) {
                        SetCode(x, y, GridCode.BufferTroopZone, true);
                    }
                    // code right side
                    if( y >= World.TOP_LEFT_Y && x >= World.BUFFER && x < World.TOP_LEFT_X && y < ( World.TOP_LEFT_Y + World.BUFFER ) ) {
                        SetCode(x, y, GridCode.BufferTroopZone, true);
                    }
                    // code bottom side
                    if( x >= 0 && x < World.BUFFER && y < ( World.TOP_LEFT_Y + World.BUFFER ) && y >= (World.PLAYABLE_OFFSET-World.BUFFER) ) {
                        SetCode(x, y, GridCode.BufferTroopZone, true);
                    }
                    // code top side
                    if( x >= World.TOP_LEFT_X && x < ( World.TOP_LEFT_X + World.BUFFER ) && y >= (World.PLAYABLE_OFFSET-World.BUFFER)  && y < ( World.TOP_LEFT_Y + World.BUFFER ) ) {
                        SetCode(x, y, GridCode.BufferTroopZone, true);
                    }
                }
			}
			
		}
        // m_activeNoTroopCells is cleared to match the counts Reset just zeroed.
        ++m_gridCodeChangeCount;
        m_activeNoTroopCells.Clear();
	}

    /// <summary>
    /// Returns the cell's live list, not a copy, and does not check bounds.
    /// </summary>
    public List<EntityController> GetAllUnits(int worldX, int worldY)
    {
        return m_gridData[worldX, worldY].Units;
    }

    /// <summary>
    /// A unit off the grid is ignored. Player troops and defenders are registered with every AoE
    /// source already on the cell; AddAoe does the reverse for units that arrive first.
    /// </summary>
    public void AddUnit(int x, int y, EntityController unit) {

        if (IsValid(x, y))
        {
            m_gridData[x, y].Units.Add(unit);

            if (unit.HasTag(TagEnum.player_troop) || unit.HasTag(TagEnum.defender)) {
                foreach (EntityController aoeSource in m_gridData[x, y].AoeSources) {
                    Main.GetInstance().aoeManager.RegisterAoeReceiver(aoeSource, unit);
                }
            }
        }
    }

    // returns true if the unit was removed
    public bool RemoveUnit(int x, int y, EntityController unit) {
        if (IsValid(x, y))
        {
            bool unitRemoved = m_gridData[x, y].Units.Remove(unit);

            if (unit.HasTag(TagEnum.player_troop) || unit.HasTag(TagEnum.defender))
            {
                foreach (EntityController aoeSource in m_gridData[x, y].AoeSources)
                {
                    Main.GetInstance().aoeManager.UnregisterAoeReceiver(aoeSource, unit);
                }
            }

            return unitRemoved;
        }

        return false;
    }

    /// <summary>
    /// Indexes the cell directly, so x and y must be on the grid; the AoeZone bit is set and the
    /// new source is registered with each player troop or defender already in the cell.
    /// </summary>
    public void AddAoe(int x, int y, EntityController obj)
    {
        SetCode(x, y, GridCode.AoeZone, true);
        m_gridData[x, y].AoeSources.Add(obj);

        var main = Main.GetInstance();

        foreach (EntityController unit in m_gridData[x, y].Units) {
            if (unit.HasTag(TagEnum.player_troop) || unit.HasTag(TagEnum.defender)) {
                main.aoeManager.RegisterAoeReceiver(obj, unit);
            }
        }
    }

    /// <summary>
    /// AoeZone stays set while at least one source remains in the cell.
    /// </summary>
    public void RemoveAoe(int x, int y, EntityController obj)
    {
        m_gridData[x, y].AoeSources.Remove(obj);
        if (m_gridData[x, y].AoeSources.Count == 0)
            SetCode(x, y, GridCode.AoeZone, false);
    }

	/// <summary>
	/// The unit is added to the new cell only if it was removed from the old one, so a unit not
	/// tracked at the old cell is not tracked at the new one either.
	/// </summary>
	public void MoveUnit(int oldx, int oldy, int newx, int newy, EntityController unit)
	{
        if( RemoveUnit(oldx, oldy, unit) ) {
		    AddUnit(newx, newy, unit);
        }
	}

    /// <summary>
    /// Scans one cell's units and returns a pooled list. Example: primary player_troop with no
    /// secondary gives every player troop in the cell.
    /// </summary>
    public ReleasableList<EntityController> GetUnitsOfType(int x, int y, TagEnum primaryTagtype, TagEnum secondaryTagtype = TagEnum.NULL)
    {
        var entityList = AllocateEntiyList();
        List<EntityController> grid = m_gridData[x, y].Units;
        int count = grid.Count;

        // When no secondary tag was given, units match on the primary tag. When a secondary tag is
        // given, units match on the secondary tag alone.
        bool noSecondaryTag = (secondaryTagtype == TagEnum.NULL);

        for (int i = 0; i < count; i++)
        {
            Tag tag = grid[i].GetTagComponent();
            if ((tag.HasTag(primaryTagtype) && noSecondaryTag) || tag.HasTag(secondaryTagtype))
            {
                entityList.List.Add(grid[i]);
            }
        }

        return entityList;
    }

    /// <summary>
    /// Covers the cells whose center is within radius of (x, y), clipped to the grid, and adds
    /// units straight into the list with no set, so a unit added to several cells appears once per
    /// cell.
    /// </summary>
    public ReleasableList<EntityController> GetUnitsInAreaOfType(int x, int y, int radius, TagEnum tagtype) {
        var entityList = AllocateEntiyList();

        int startx = Math.Max(0, x - radius);
        int endx = Math.Min(Width - 1, x + radius);
        int endy = Math.Min(Height - 1, y + radius);
        int starty = Math.Max(0, y - radius);
        // Compared with squared distances to avoid square roots; radius 1 covers the center and
        // its four side neighbors, since a diagonal has squared distance 2 > 1.
        int radiusSquared = radius * radius;

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                int squaredDist = ((px - x) * (px - x) + (py - y) * (py - y));
                if (squaredDist > radiusSquared) { continue; }

                if (tagtype == TagEnum.NULL) {
                    entityList.List.AddRange(m_gridData[px, py].Units);
                }
                else {
                    var units = m_gridData[px, py].Units;
                    foreach (EntityController unit in units) {
                        if (unit.GetTagComponent().HasTag(tagtype)) {
                            entityList.List.Add(unit);
                        }
                    }
                }
            }
        }

        return entityList;
    }

    /// <summary>
    /// Like GetUnitsInAreaOfType but also takes game pieces and gathers everything through
    /// m_tempHashSet, so a building covering several cells in range appears once; the result order
    /// is the set's order.
    /// </summary>
    public ReleasableList<EntityController> GetAllInAreaOfType(int x, int y, int radius, TagEnum tagtype) {
        int startx = Math.Max(0, x - radius);
        int endx = Math.Min(Width - 1, x + radius);
        int endy = Math.Min(Height - 1, y + radius);
        int starty = Math.Max(0, y - radius);
        int radiusSquared = radius * radius;

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                int squaredDist = ((px - x) * (px - x) + (py - y) * (py - y));
                if (squaredDist > radiusSquared) { continue; }

                // Copying the struct is enough here because only its lists are read and they are
                // shared references.
                var gridData = m_gridData[px, py];

                if (tagtype == TagEnum.NULL) {
                    m_tempHashSet.UnionWith(gridData.Units);
                    m_tempHashSet.UnionWith(gridData.GamePieces);
                }
                else {
                    foreach (EntityController unit in gridData.Units) {
                        if (unit.GetTagComponent().HasTag(tagtype)) {
                            m_tempHashSet.Add(unit);
                        }
                    }
                    foreach (EntityController unit in gridData.GamePieces) {
                        if (unit.GetTagComponent().HasTag(tagtype)) {
                            m_tempHashSet.Add(unit);
                        }
                    }
                }
            }
        }

        // Copied out before clearing, since the next query reuses the same set.
        var entityList = AllocateEntiyList();
        entityList.List.AddRange(m_tempHashSet);
        m_tempHashSet.Clear();
        return entityList;
    }

    /// <summary>
    /// Same as GetAllInAreaOfType over the full clipped square: radius 1 covers all 3 x 3 = 9
    /// cells, corners included.
    /// </summary>
    public ReleasableList<EntityController> GetAllInSquareAreaOfType(int x, int y, int radius, TagEnum tagtype)
    {
        int startx = Math.Max(0, x - radius);
        int endx = Math.Min(Width - 1, x + radius);
        int endy = Math.Min(Height - 1, y + radius);
        int starty = Math.Max(0, y - radius);

        for (int py = starty; py <= endy; ++py)
        {
            for (int px = startx; px <= endx; ++px)
            {
                var gridData = m_gridData[px, py];

                if (tagtype == TagEnum.NULL)
                {
                    m_tempHashSet.UnionWith(gridData.Units);
                    m_tempHashSet.UnionWith(gridData.GamePieces);
                }
                else
                {
                    foreach (EntityController unit in gridData.Units)
                    {
                        if (unit.GetTagComponent().HasTag(tagtype))
                        {
                            m_tempHashSet.Add(unit);
                        }
                    }
                    foreach (EntityController unit in gridData.GamePieces)
                    {
                        if (unit.GetTagComponent().HasTag(tagtype))
                        {
                            m_tempHashSet.Add(unit);
                        }
                    }
                }
            }
        }

        var entityList = AllocateEntiyList();
        entityList.List.AddRange(m_tempHashSet);
        m_tempHashSet.Clear();
        return entityList;
    }

    /// <summary>
    /// Returns the first game piece on the cell with the tag, or false with build set to null.
    /// </summary>
    public bool TryGetOneOfType(out EntityController build, int x, int y, TagEnum tagType) {
        build = GetFirstBuildingOfType(x, y, tagType);
        return build != null;
    }

    // convienence functions for common types
    public EntityController GetWallAt(int x, int y)
    {
        return GetFirstBuildingOfType(x, y, TagEnum.wall);
    }

    public EntityController GetBuildingAt(int x, int y)
    {
        return GetFirstBuildingOfType(x, y, TagEnum.building);
    }

    /// <summary>
    /// TagEnum.NULL matches every piece; one cell holds each piece once per placement, so no set is
    /// used.
    /// </summary>
    public ReleasableList<EntityController> GetBuildsOfType(int x, int y, TagEnum tagtype)
    {
        var entityList = AllocateEntiyList();
        List<EntityController> grid = m_gridData[x, y].GamePieces;
        foreach (EntityController ec in grid)
        {
            if (ec.GetTagComponent().HasTag(tagtype) || (tagtype == TagEnum.NULL))
            {
                entityList.List.Add(ec);
            }
        }

        return entityList;
    }

    /// <summary>
    /// Returns the earliest-added matching piece on the cell, or with NULL simply the first piece;
    /// null if none match.
    /// </summary>
    public EntityController GetFirstBuildingOfType(int x, int y, TagEnum tagtype)
    {
        List<EntityController> grid = m_gridData[x, y].GamePieces;

        int count = grid.Count;

        if ( tagtype == TagEnum.NULL ) {
            return (count > 0) ? grid[0] : null;
        }

        for ( int i = 0; i < count; ++i ) {
            if ( grid[i].GetTagComponent().HasTag(tagtype) ) {
                return grid[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Looks only at the four side neighbors of the cell under pos, not the cell itself or
    /// diagonals, and removes duplicates through m_tempHashSet.
    /// </summary>
    public ReleasableList<EntityController> GetSurroundingBuildsOfType(Vector3 pos, TagEnum tagtype)
    {
        int x = GamePosToWorldPosX(pos);
        int y = GamePosToWorldPosY(pos);
        GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, -Vector2.right);
        GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, Vector2.right);
        GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, Vector2.up);
        GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, -Vector2.up);

        var entityList = AllocateEntiyList();
        entityList.List.AddRange(m_tempHashSet);
        m_tempHashSet.Clear();
        return entityList;
    }

    /// <summary>
    /// The direction's components are cast to int, so only unit steps such as (1, 0) move the cell;
    /// an off-grid neighbor adds nothing.
    /// </summary>
    private void GetBuildingsInDirection(TagEnum tagtype, int x, int y, HashSet<EntityController> hashset, Vector2 direction)
    {
        int dx = x + (int)direction.x;
        int dy = y + (int)direction.y;
        if (dx >= 0 && dx < m_width && dy >= 0 && dy < m_height)
        {
            if (tagtype == TagEnum.NULL)
            {
                hashset.UnionWith(m_gridData[dx, dy].GamePieces);
            }
            else
            {
                foreach (EntityController unit in m_gridData[dx, dy].GamePieces)
                {
                    if (unit.GetTagComponent().HasTag(tagtype) || (tagtype == TagEnum.NULL))
                    {
                        hashset.Add(unit);
                    }
                }
            }
        }
    }

    public int GetGridCodesUnderEntityController(EntityController entityController) {
        return GetGridCodesUnderIsoBody(entityController.isobody);
    }

    public int GetGridCodesUnderIsoBody(IsoBody isobody) {
        return GetGridCodesUnderIsoBodyAtPosition(isobody, isobody.position);
    }

    /// <summary>
    /// Rounds both ends up. Example: center x 10.5 and extent 1 give start ceil(9.5) = 10 and end
    /// ceil(11.5) = 12, so cells 10 and 11 are read, since the end is exclusive.
    /// </summary>
    public int GetGridCodesUnderIsoBodyAtPosition(IsoBody isobody, Vector3 pos) {
        Vector3 center = Util.GetWorldCoordinatesOfPosition(pos);
		Vector3 size = isobody.GetBounds().extents;

		int startx = Mathf.CeilToInt(center.x - size.x);
		int starty = Mathf.CeilToInt(center.y - size.y);
		int endx = Mathf.CeilToInt(center.x + size.x);
		int endy = Mathf.CeilToInt(center.y + size.y);

        return GetGridCodesInArea(startx, starty, endx, endy);
    }

    /// <summary>
    /// Ends are exclusive, unlike GetEntityExtents, and m_gridCodes is indexed without a bounds
    /// check, so the whole range must lie on the grid.
    /// </summary>
    public int GetGridCodesInArea(int startX, int startY, int endX, int endY) {

        int groupCodes = 0;
        for (int ix = startX; ix < endX; ++ix) {
            for (int iy = startY; iy < endY; ++iy) {
                groupCodes = groupCodes | m_gridCodes[ix, iy];
            }
        }
        return groupCodes;
    }
    
    /// <summary>
    /// Circle test as in GetUnitsInAreaOfType, but over game pieces, and through m_tempHashSet so
    /// multi-cell buildings appear once.
    /// </summary>
    public ReleasableList<EntityController> GetBuildsInAreaofType(int x, int y, int radius, TagEnum tagtype) {
        int startx = Math.Max(0, x - radius);
        int endx = Math.Min(Width - 1, x + radius);
        int endy = Math.Min(Height - 1, y + radius);
        int starty = Math.Max(0, y - radius);
        int radiusSquared = radius * radius;

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                int squaredDist = ((px - x) * (px - x) + (py - y) * (py - y));
                if (squaredDist > radiusSquared) { continue; }

                List<EntityController> units = m_gridData[px, py].GamePieces;
                foreach (EntityController build in units) {
                    if (tagtype == TagEnum.NULL || build.GetTagComponent().HasTag(tagtype)) {
                        m_tempHashSet.Add(build);
                    }
                }
            }
        }

        var entityList = AllocateEntiyList();
        entityList.List.AddRange(m_tempHashSet);
        m_tempHashSet.Clear();
        return entityList;
    }

    /// <summary>
    /// Scans every cell of the entity's own footprint without IsValid checks, so the footprint must
    /// lie on the grid.
    /// </summary>
    public ReleasableList<EntityController> GetBuildsInEntityOfType(EntityController entity, TagEnum tagtype) {
        int startx, starty, endx, endy;
        GetEntityExtents(entity, out startx, out endx, out starty, out endy);

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                List<EntityController> units = m_gridData[px, py].GamePieces;
                foreach (EntityController build in units) {
                    if (tagtype == TagEnum.NULL || build.GetTagComponent().HasTag(tagtype)) {
                        m_tempHashSet.Add(build);
                    }
                }
            }
        }

        var entityList = AllocateEntiyList();
        entityList.List.AddRange(m_tempHashSet);
        m_tempHashSet.Clear();
        return entityList;
    }


    /// <summary>
    /// Returns the first match in a row-by-row scan from (startx, starty), or null.
    /// </summary>
    public EntityController GetFirstBuildingInEntityOfType(EntityController entity, TagEnum tagtype) {
        int startx, starty, endx, endy;
        GetEntityExtents(entity, out startx, out endx, out starty, out endy);

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                List<EntityController> units = m_gridData[px, py].GamePieces;
                foreach (EntityController build in units) {
                    if (tagtype == TagEnum.NULL || build.GetTagComponent().HasTag(tagtype)) {
                        return build;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the live list, not a copy; decode its entries with ConvertIndexToXY.
    /// </summary>
    public List<ushort> GetNoTroopCells() {
        return m_activeNoTroopCells;
    }

    public List<EntityController> GetEntities(int worldX, int worldY)
    {
        return m_gridData[worldX, worldY].GamePieces;
    }

    /// <summary>
    /// Matches by component name through the entity's GetComponent; returns the first piece that
    /// has it, or null.
    /// </summary>
    public EntityController GetEntityWithComponent(int worldX, int worldY, string componentType)
    {
        List<EntityController> entityControllers = m_gridData[worldX, worldY].GamePieces;

        foreach( EntityController entityController in entityControllers )
        {
            if( entityController.GetComponent(componentType) != null )
            {
                return entityController;
            }
        }

        return null;
    }

    public EntityController GetEntityWithTag( Vector3 isoPos, TagEnum tagType )
    {
        // Round the position.
        Vector3 roundIsoPos = new Vector3(Mathf.Round(isoPos.x), Mathf.Round(isoPos.y), Mathf.Round(isoPos.z));
        Vector3 worldPos = Util.Waypoint2World(roundIsoPos);
        return GetEntityWithTag((int) worldPos.x, (int) worldPos.y, tagType );
    }

    /// <summary>
    /// Pieces without a Tag component are skipped rather than failing.
    /// </summary>
    public EntityController GetEntityWithTag(int worldX, int worldY, TagEnum tagType)
    {
        List<EntityController> entityControllers = m_gridData[worldX, worldY].GamePieces;

        foreach (EntityController entityController in entityControllers)
        {
            Tag entityTag = entityController.GetTagComponent();
            if( entityTag != null && entityTag.HasTag(tagType) )
            {
                return entityController;
            }
        }

        return null;
    }

    /// <summary>
    /// Path blockers with a body are added to the GamePieces of every covered cell and their area
    /// gets StartBuilding; buildings and no-troop-zone entities also get a no-troop zone. Group
    /// objects get the same treatment.
    /// </summary>
    public void StartObjectBuilding(EntityController entity) {
        if (entity.GetTagComponent() != null && entity.GetTagComponent().HasTag(TagEnum.path_blocker) && entity.isobody != null) {
            try {
                PlaceBuilding(entity);
            } catch (Exception ex) {
               DBG.Log( ex.Message, DBG.LogSeverity.ERROR );    // log the error with extra info in a way that does not cause a crash.
               entity.ForcePosition(Vector3.zero);                   // the error means that this entity can not place a building anywhere,, so move the entity to 0,0 in iso so workers will fix it
               PlaceBuilding(entity);                                // apply the building code to land, This will also have an error but will not crash the game because it is a different location than anything important
            }

            // Marks the footprint as under construction; CompleteObjectBuilding later clears this
            // bit for path blockers.
            SetBuildingStart(entity.isobody.position, entity.isobody.box);
        }
        if (entity.GetTagComponent().HasTag(TagEnum.building) || entity.GetTagComponent().HasTag(TagEnum.no_troops_zone)) {


			if (!entity.GetTagComponent().HasTag(TagEnum.CTW_Environment) && !entity.GetTagComponent().HasTag(TagEnum.caravan)) {
                // The zone is the box plus one cell on each side: a 3 x 3 box gives a 5 x 5 zone
                // with weight 1.
                Vector3 size = entity.isobody.box + new Vector3(2.0f,2.0f,0.0f);
                SetNoTroopZoneInArea(entity.isobody.position, size, true);
			}
                
        }

        // do the same to all children objects within this body
        List<EntityController> groupObjects = entity.GetGroupObjects();
        // Children are handled after the parent, each with its own tags and body.
        if (groupObjects != null) {
            foreach (EntityController subEntity in groupObjects) {
                StartObjectBuilding(subEntity);
            }
        }
    }

    /// <summary>
    /// Removing first keeps a re-added entity from being listed twice in GamePieces and from
    /// stacking its no-troop weight again.
    /// </summary>
    public void AddObjectBuilding(EntityController entity)
    {
        RemoveObjectBuilding(entity);
        StartObjectBuilding(entity);
        CompleteObjectBuilding(entity);
    }

    /// <summary>
    /// Writes the final codes for a placed entity; CompleteObjectBuilding expects
    /// StartObjectBuilding to have placed it already, and runs on each group object too.
    /// </summary>
    public void CompleteObjectBuilding(EntityController entity) {
        IsoBody iso = entity.isobody;
        Tag tag = entity.GetTagComponent();
        bool disable_partial_blocking = tag.HasTag(TagEnum.disable_partial_blocking);

        if (tag != null && tag.HasTag(TagEnum.path_blocker) && iso != null) {
            // Buildings get both Building and Blocked; other path blockers only Blocked. Both drop
            // StartBuilding and, unless disable_partial_blocking is tagged, mark the footprint's
            // edge cells as partial.
            if (tag.HasTag(TagEnum.building)) {
                SetActualBuildingComplete(iso.position, iso.box, !disable_partial_blocking);
            }
            else {
                SetPathBlockerComplete(iso.position, iso.box, !disable_partial_blocking);
            }
        }

        if (tag != null && tag.HasTag(TagEnum.expansion) && iso != null) {
            SetCodesInArea(iso.position, iso.box, GridCode.Expansion, true);
        }

        if (tag != null && tag.HasTag(TagEnum.wall) && iso != null) {
            SetCodesInArea(iso.position, iso.box, GridCode.Wall, true);
            // Gate bits go on the single cell under the position, not the whole footprint.
            if (entity.IsGate()) {
                SetCode(iso.position, GridCode.Gate, true);
                if (entity.IsGateOpen()) {
                    SetCode(iso.position, GridCode.OpenGate, true);
                }
            }
        }

        // Shipments get Road here; RemoveObjectBuildingFromLocation clears Road only for roads and
        // traps.
        if (tag != null && (tag.HasTag(TagEnum.road) || tag.HasTag(TagEnum.trap) || tag.HasTag(TagEnum.shipment)) ) {
            if (iso != null) {
                SetCodesInArea(iso.position, iso.box, GridCode.Road, true);
            }
        }

        // do the same to all children objects within this body
        List<EntityController> groupObjects = entity.GetGroupObjects();

        foreach (EntityController subEntity in groupObjects) {
            CompleteObjectBuilding(subEntity);
        }
    }

    /// <summary>
    /// Path blockers are cleared through their footprint at the current position; other entities
    /// only lose their no-troop zone and, for expansions, their location codes.
    /// </summary>
    public void RemoveObjectBuilding(EntityController entity)
    {
        if (entity.GetTagComponent() != null && entity.GetTagComponent().HasTag(TagEnum.path_blocker) && entity.isobody != null)
        {
            // True only if every covered cell still listed the entity, so codes are not cleared
            // for an entity that was already removed.
            bool wasCleared = UnplaceBuilding(entity);
            if (wasCleared)
            {
                IsoBody iso = entity.isobody;
                RemoveObjectBuildingFromLocation(entity, iso.position);
            }
        }
        else
        {
            // Same box-plus-two area StartObjectBuilding used, so the weight removed matches the
            // weight added.
            if ((entity.GetTagComponent().HasTag(TagEnum.building) || entity.GetTagComponent().HasTag(TagEnum.no_troops_zone)) && !entity.GetTagComponent().HasTag(TagEnum.CTW_Environment) && !entity.GetTagComponent().HasTag(TagEnum.caravan))
            {
                Vector3 size = entity.isobody.box + new Vector3(2.0f,2.0f,0.0f);
                SetNoTroopZoneInArea(entity.isobody.position, size, false);
            }

            if (entity.GetTagComponent().HasTag(TagEnum.expansion))
            {
                RemoveObjectBuildingFromLocation(entity, entity.isobody.position);
            }
        }
    }

    // Mainly used to remove blocked squares that the objects have already moved on from but the 
    // client wants to see.
    public void RemoveObjectBuildingFromLocation(EntityController entity, Vector3 position )
    {
        // Works from a given position rather than the body's own, so it can clear cells at a spot
        // the entity has left.
        IsoBody iso = entity.isobody;
        Tag tag = entity.GetTagComponent();
        // The result of UnplaceBuilding is ignored here, so codes are cleared even if the pieces
        // were already taken out by RemoveObjectBuilding.
        if (tag != null && tag.HasTag(TagEnum.path_blocker) && iso != null && !tag.HasTag(TagEnum.wall) )
        {
            UnplaceBuilding(entity, position);
            // Clears every structural code over the footprint, including Unplayable and Road,
            // whatever set them.
            ClearBuilding(position, iso.box);
        }

        if (tag != null && tag.HasTag(TagEnum.expansion) && iso != null)
        {
            SetCodesInArea(position, iso.box, World.GridCode.Expansion, false);
            SetCodesInArea(position, iso.box, World.GridCode.PartialExpansion, false);
        }

        // Wall codes and Blocked are cleared on the single cell under the position only.
        if (tag != null && tag.HasTag(TagEnum.wall) && iso != null)
        {
            UnplaceBuilding(entity, position);
            SetCode(position, GridCode.Blocked, false);
            SetCode(position, World.GridCode.Wall, false);
            if (entity.IsGate())
            {
                SetCode(position, World.GridCode.Gate, false);
                SetCode(position, World.GridCode.OpenGate, false);
            }
        }

        if (tag != null && (tag.HasTag(TagEnum.road) || tag.HasTag(TagEnum.trap)) )
        {
            if (iso != null)
            {
                SetCodesInArea(position, iso.box, World.GridCode.Road, false);
            }
        }

        // The no-troop zone is cleared only at the peaceful home, only where StartObjectBuilding
        // set one, and its size matches the box plus 2 used when it was set.
        if ((tag.HasTag(TagEnum.building) || tag.HasTag(TagEnum.no_troops_zone)) && !tag.HasTag(TagEnum.CTW_Environment) && !tag.HasTag(TagEnum.caravan))
        {
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                Vector3 size = iso.box + new Vector3(2.0f,2.0f,0.0f);
                SetNoTroopZoneInArea(position, size, false);
            }
        }

        // do the same to all children objects within this body
        if (entity != null)
        {
            // Each child's stored offset is added to the parent's position. Example: parent at (4,
            // 2, 0) and child offset (1, 0, 0) clears the child at (5, 2, 0).
            List<EntityController> groupObjects = entity.GetGroupObjects();
            Dictionary<EntityController, Vector3> groupPositions = entity.GetGroupPositions();
            foreach (EntityController subEntity in groupObjects)
            {
                Vector3 startPosition = groupPositions[subEntity];
                Vector3 newPosition = position + startPosition;
                RemoveObjectBuildingFromLocation(subEntity, newPosition);
            }
        }
    }

    // Extreme caution should be used if this function is ever exposed
    // Using it incorrectly could add units to a GamePieces grid, and then never be able to remove them
    // as the grid code condition will never be True
    // The correct way to call this, is to call PlaceBuilding, then use the entire resulting GamePieces list as required
    // The same entire list should then be used when Removing the buildings later on
    // So, it's best to keep it private and only call PlaceBuilding and UnplaceBuilding for Game Pieces
    private void PlaceBuilding(EntityController go) {
        // No Contains check is made, so placing the same entity twice lists it twice per cell;
        // AddObjectBuilding removes before placing to avoid this.
        int startx, endx, starty, endy;
        GetEntityExtents(go, out startx, out endx, out starty, out endy);

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                // with massive collider table this will now throw errors here
                m_gridData[px, py].GamePieces.Add(go);
            }
        }
    }

    // retrieves the inclusive start and ends of the entity in grid coordinates
    public void GetEntityExtents(EntityController go, out int startx, out int endx, out int starty, out int endy)
    {
        // Uses the body's current position and box.
        IsoBody iso = go.isobody;
        GetEntityExtents(iso.position, iso.box, out startx, out endx, out starty, out endy);
    }

    /// <summary>
    /// Start is the center's grid position minus half the box (rounded down) plus the center's
    /// fraction. Example with offset x 30: center 2.5 and box 3 give 32.5 - 1 + 0.5 = 32, so cells
    /// 32 to 34; center 2 and box 2 give 32 - 1 + 0 = 31, so cells 31 to 32.
    /// </summary>
    public void GetEntityExtents(Vector3 center, Vector3 box, out int startx, out int endx, out int starty, out int endy)
    {
        Vector3 size = box * 0.5f;

        Vector3 testr = (center + m_worldOffset);
        float modx = testr.x - Mathf.Floor(testr.x);
        float mody = testr.y - Mathf.Floor(testr.y);

        startx = (int)((center.x + m_worldOffset.x) - Mathf.Floor(size.x) + modx);
        endx = startx + (int)box.x - 1;		// inclusive end
        starty = (int)((center.y + m_worldOffset.y) - Mathf.Floor(size.y) + mody);
        endy = starty + (int)box.y - 1;		// inclusive end
    }

    /// <summary>
    /// Stops at the first off-grid cell or cell not holding go and returns false; cells scanned
    /// before that keep the removal.
    /// </summary>
    private bool UnplaceBuilding(EntityController go) {
        int startx, endx, starty, endy;
        GetEntityExtents(go, out startx, out endx, out starty, out endy);

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                if (!IsValid(px, py)) {
                    return false;
                }
                if (!m_gridData[px, py].GamePieces.Contains(go)) {
                    // our unit isn't there to unplace,, so don't go any further
                    return false;
                }
                m_gridData[px, py].GamePieces.Remove(go);
            }
        }

        return true;
    }

    /// <summary>
    /// Unlike the overload above, off-grid cells are skipped rather than ending the scan.
    /// </summary>
    private bool UnplaceBuilding(EntityController go, Vector3 position) {
        int startx, endx, starty, endy;
        GetEntityExtents(position, go.isobody.box, out startx, out endx, out starty, out endy);

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                if (IsValid(px, py)) {
                    if (!m_gridData[px, py].GamePieces.Contains(go)) {
                        // our unit isn't there to unplace,, so don't go any further
                        return false;
                    }
                    m_gridData[px, py].GamePieces.Remove(go);
                }
            }
        }

        return true;
    }

    //*******************
    // BUILDINGS
    //*******************
    private void SetBuildingStart(Vector3 gameCenter, Vector3 size) {
        // Marks the whole footprint StartBuilding; cells off the grid are skipped by SetCode.
        SetCodesInArea(gameCenter, size, GridCode.StartBuilding, true);
    }

    /// <summary>
    /// Order is Building, then Blocked, then StartBuilding cleared, then the edge partials on top.
    /// </summary>
    private void SetActualBuildingComplete(Vector3 gameCenter, Vector3 size, bool doPartials = true) {
        SetCodesInArea(gameCenter, size, World.GridCode.Building, true);

        SetCodesInArea(gameCenter, size, World.GridCode.Blocked, true);
        SetCodesInArea(gameCenter, size, World.GridCode.StartBuilding, false);

        if (doPartials) {
            SetOuterPartialCodesInArea(gameCenter, size);
        }
    }

    /// <summary>
    /// Same as SetActualBuildingComplete without the Building bit.
    /// </summary>
    private void SetPathBlockerComplete(Vector3 gameCenter, Vector3 size, bool doPartials = true) {
        SetCodesInArea(gameCenter, size, World.GridCode.Blocked, true);
        SetCodesInArea(gameCenter, size, World.GridCode.StartBuilding, false);

        if (doPartials) {
            SetOuterPartialCodesInArea(gameCenter, size);
        }
    }

    /// <summary>
    /// Each call sweeps the footprint once, nine sweeps in all.
    /// </summary>
    private void ClearBuilding(Vector3 gameCenter, Vector3 size) {
        SetCodesInArea(gameCenter, size, GridCode.StartBuilding, false);
        SetCodesInArea(gameCenter, size, GridCode.Wall, false);
        SetCodesInArea(gameCenter, size, GridCode.Gate, false);
        SetCodesInArea(gameCenter, size, GridCode.OpenGate, false);
        SetCodesInArea(gameCenter, size, GridCode.Blocked, false);
        SetCodesInArea(gameCenter, size, GridCode.PartialMask, false);
        SetCodesInArea(gameCenter, size, GridCode.Road, false);
        SetCodesInArea(gameCenter, size, GridCode.Building, false);
        SetCodesInArea(gameCenter, size, GridCode.Unplayable, false);
    }

    /// <summary>
    /// True only for 0 &lt;= x &lt; width and 0 &lt;= y &lt; height.
    /// </summary>
    public bool IsValid(int xpos, int ypos) {
		if (xpos < 0 ||  ypos < 0 || xpos >= m_width || ypos >= m_height) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// A Road cell counts as open even if Blocked, a Wall cell never does, and partial bits are
	/// ignored: Blocked|Road gives true, Blocked alone gives false.
	/// </summary>
	public bool IsOpenOrPartialBlockedGridSquare(int xpos, int ypos) {
        if (!IsValid(xpos, ypos)) {
            return false;
        }

        return ( HasCode(xpos, ypos, World.GridCode.Road) || !HasCode(xpos, ypos, World.GridCode.Blocked) ) && !HasCode(xpos, ypos, World.GridCode.Wall);
	}
	
	/// <summary>
	/// Example: PartialBlocked alone gives false, while Blocked|Road gives true through the second
	/// clause.
	/// </summary>
	public bool IsCompletelyOpenGridSquare(int xpos, int ypos) {
		if (!IsValid(xpos, ypos)) {
			return false;
		}

        bool blocked = HasCode(xpos, ypos, World.GridCode.Blocked);
        bool partialBlocked = HasCode(xpos, ypos, World.GridCode.PartialBlocked);
        bool road = HasCode(xpos, ypos, World.GridCode.Road);
        bool wall = HasCode(xpos, ypos, World.GridCode.Wall);

        bool isOpen = (!blocked && !partialBlocked) || (road && !wall);

        return isOpen;
	}

	public void SetBlocked(int xpos, int ypos, bool onOff) {
        SetCode(xpos, ypos, World.GridCode.Blocked, onOff);
	}

    public bool IsRoad(int xpos, int ypos) {
        return HasCode(xpos, ypos, World.GridCode.Road);
    }

    public bool IsWall(int xpos, int ypos) {
        return HasCode(xpos, ypos, World.GridCode.Wall);
    }

    /// <summary>
    /// Reads the stacked count, not the NoTroopZone code, and has no bounds check.
    /// </summary>
    public bool IsNoTroopZone(int xpos, int ypos) {
        int zoneCount = m_gridData[xpos, ypos].NoTroopZoneCount;
        return ( zoneCount > 0 );
    }

    /// <summary>
    /// Truncates toward zero instead of flooring: game x -29.7 with offset 30 gives 0.3 and cell 0.
    /// </summary>
    public bool IsNoTroopZoneFloat(float x, float y) {
        Vector3 pos = new Vector3(x, y, 0) + m_worldOffset;
        int xWorld = (int)(pos.x);
        int yWorld = (int)(pos.y);

        return IsNoTroopZone(xWorld, yWorld);   // note: you would think this is off,, but it works
    }

    /// <summary>
    /// No bounds check; the cell must be on the grid. True if any bit of code is set.
    /// </summary>
    public bool HasCode(int xpos, int ypos, World.GridCode code) {
        return (m_gridCodes[xpos, ypos] & (int)code) > 0;
    }

    public int GetCodes(int xpos, int ypos) {
        return m_gridCodes[xpos, ypos];
    }

    /// <summary>
    /// Floors after adding the offset: game x 2.6 with offset 30 gives cell 32, where
    /// GamePosToWorldPosX gives 33.
    /// </summary>
    public void SetCode(Vector3 position, World.GridCode code, bool onOff) {
        Vector3 pos = position + m_worldOffset;
        int xpos = (int)Mathf.Floor(pos.x);
        int ypos = (int)Mathf.Floor(pos.y);

        SetCode(xpos, ypos, code, onOff);
    }

	/// <summary>
	/// Off-grid cells are ignored silently.
	/// </summary>
	public void SetCode(int xpos, int ypos, World.GridCode code, bool onOff) {
        if (!IsValid(xpos, ypos)) {
            return;
        }

		if (onOff) {
			m_gridCodes[xpos, ypos] |= (int)code;
		} else {
			m_gridCodes[xpos, ypos] &= ~(int)code;
		}
        ++m_gridCodeChangeCount;
	}

    /// <summary>
    /// Adding the fraction before truncating rounds to the nearest cell for non-negative values:
    /// 3.25 gives (int)3.5 = 3, 3.75 gives (int)4.5 = 4, and 3.5 gives 4.
    /// </summary>
    public int GamePosToWorldPosX(Vector3 gamePos) {
        Vector3 temp = gamePos + m_worldOffset;
        float modx = temp.x - Mathf.Floor(temp.x);
        int x = (int)((temp.x) + modx);

        return x;
    }

    public int GamePosToWorldPosY(Vector3 gamePos) {
        Vector3 temp = gamePos + m_worldOffset;
        float mody = temp.y - Mathf.Floor(temp.y);
        int y = (int)((temp.y) + mody);

        return y;
    }

    /// <summary>
    /// Subtracting the fraction leaves floor(gamePos - offset): 3.75 - 30 = -26.25 gives -27.
    /// </summary>
    public int WorldPosToGamePosX(Vector3 gamePos) {
        Vector3 temp = gamePos - m_worldOffset;
        float modx = temp.x - Mathf.Floor(temp.x);
        int x = (int)((temp.x) - modx);

        return x;
    }

    public int WorldPosToGamePosY(Vector3 gamePos) {
        Vector3 temp = gamePos - m_worldOffset;
        float mody = temp.y - Mathf.Floor(temp.y);
        int y = (int)((temp.y) - mody);

        return y;
    }

    /// <summary>
    /// Same rounding as GamePosToWorldPosX on one axis: 2.75 + 30 = 32.75 gives 33.
    /// </summary>
    public int GameXToWorldPosX(float gameX) {
        float temp = gameX + m_worldOffset.x;
        float modx = temp - Mathf.Floor(temp);
        int x = (int)((temp) + modx);

        return x;
    }

    public int GameYToWorldPosY(float gameY) {
        float temp = gameY + m_worldOffset.y;
        float mody = temp - Mathf.Floor(temp);
        int y = (int)((temp) + mody);

        return y;
    }

    /// <summary>
    /// Applies one code over the footprint GetEntityExtents computes; cells off the grid are
    /// skipped.
    /// </summary>
    public void SetCodesInArea(Vector3 gameCenter, Vector3 size, World.GridCode code, bool onOff) {
		int startx;
		int starty;
		int endx;
		int endy;

        GetEntityExtents(gameCenter, size, out startx, out endx, out starty, out endy);

        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
				SetCode(px, py, code, onOff);
			}
		}
	}

    // IMPORTANT: only use when implementing terrain within buildings place and replace functions
    public void ProcessTroopZonesWithNegativeWeights(EntityController ec, Vector3 size, bool onOff, int weight) {
        // With negativeWeight, clearing leaves the count below zero instead of resetting it to 0,
        // so later sets must first make up that deficit.
        bool negativeWeight = true;
        SetNoTroopZoneInArea(ec.isobody.position, size, onOff, weight, negativeWeight);
    }

    /// <summary>
    /// Uses the entity's current position with the given size and weight.
    /// </summary>
    public void ProcessTroopZones(EntityController ec, Vector3 size, bool onOff, int weight) {
        SetNoTroopZoneInArea(ec.isobody.position, size, onOff, weight);
    }

    /// <summary>
    /// Weight 1 matches StartObjectBuilding and the removal paths, so each zone set by one is
    /// cleared by the other.
    /// </summary>
    private void SetNoTroopZoneInArea(Vector3 gameCenter, Vector3 size, bool onOff) {
        SetNoTroopZoneInArea(gameCenter, size, onOff, 1);
    }

    /// <summary>
    /// Adds weight to each cell's NoTroopZoneCount on set and subtracts it on clear, so overlapping
    /// zones stack. A cell joins m_activeNoTroopCells and gains the NoTroopZone code only when its
    /// count rises from 0 or below to above 0, and leaves both once the count drops to 0 or below.
    /// Cells off the grid are skipped.
    /// </summary>
    private void SetNoTroopZoneInArea(Vector3 gamePosition, Vector3 size, bool onOff, int weight, bool negativeWeight = false) {
        int startx;
        int endx;
        int starty;
        int endy;

        GetEntityExtents(gamePosition, size, out startx, out endx, out starty, out endy);

        // only add in areas we want added with weight
        for (int py = starty; py <= endy; ++py) {
            for (int px = startx; px <= endx; ++px) {
                if (!IsValid(px, py)) {
                    continue;
                }

                if (onOff) {
                    m_gridData[px, py].NoTroopZoneCount += weight;
                    // Only the weight that lifts the count above 0 adds the cell, by any weight,
                    // so a stacked zone does not add it twice.
                    if (m_gridData[px, py].NoTroopZoneCount > 0 && m_gridData[px, py].NoTroopZoneCount - weight <= 0) {
                        m_activeNoTroopCells.Add(ConvertXYToIndex(px, py));
                        SetCode(px, py, GridCode.NoTroopZone, true);
                    }
                } else {
                    m_gridData[px, py].NoTroopZoneCount -= weight;
                    if (m_gridData[px, py].NoTroopZoneCount <= 0) {
                        // Example with negativeWeight: count 0 cleared by 2 stays at -2; a later
                        // set of weight 1 gives -1 and the cell stays inactive, while one of
                        // weight 3 gives 1 and activates it.
                        if (!negativeWeight) {
                            m_gridData[px, py].NoTroopZoneCount = 0;
                        }

                        // Removing an index not in the list does nothing, so clearing an inactive
                        // cell is harmless.
                        m_activeNoTroopCells.Remove(ConvertXYToIndex(px, py));
                        SetCode(px, py, GridCode.NoTroopZone, false);
                    }
                }

            }
        }
    }

	/// <summary>
	/// Marks the footprint's border cells PartialBlocked plus the side they face; inner cells get
	/// nothing.
	/// </summary>
	private void SetOuterPartialCodesInArea(Vector3 gameCenter, Vector3 size) {
		int startx;
		int endx;
		int starty;
		int endy;
        GetEntityExtents(gameCenter, size, out startx, out endx, out starty, out endy);

		if (startx == endx && starty == endy) {
			// just a 1x1 but thinks it's a partial from an expansion,, just return no partial to be set
			return;
		}

		for (int py = starty; py <= endy; ++py) {
			for (int px = startx; px <= endx; ++px) {
				// Tests are independent, so a corner gets two directions: in a 3 x 3 box, (startx,
				// starty) gets NegX and NegY, and the center cell none. A box one cell wide gives
				// each cell both NegX and PosX.
				if (px == startx) {
					SetCode(px, py, World.GridCode.PartialBlocked, true);
					SetCode(px, py, World.GridCode.PartialNegX, true);
				}
				if (py == starty) {
					SetCode(px, py, World.GridCode.PartialBlocked, true);
					SetCode(px, py, World.GridCode.PartialNegY, true);
				}
				if (px == endx) {
					SetCode(px, py, World.GridCode.PartialBlocked, true);
					SetCode(px, py, World.GridCode.PartialPosX, true);
				}
				if (py == endy) {
					SetCode(px, py, World.GridCode.PartialBlocked, true);
					SetCode(px, py, World.GridCode.PartialPosY, true);
				}
					
			}
		}
	}

    /// <summary>
    /// Returns the four corners of cell (x, y) in the order bottom-left, bottom-right, top-right,
    /// top-left, each passed through IsoTransform.iso2Screen with z forced to zToUse. The half-cell
    /// shift centers the quad on the cell: with offset x 30, cell 30 spans game x -0.5 to 0.5.
    /// </summary>
    public Vector3[] ConvertWorldXYToRenderQuad(int x, int y, float zToUse) {
        Vector3 center = new Vector3(0.5f, 0.5f, 0.0f);
        Vector3 bl = new Vector3(x, y, 0f) - center - m_worldOffset;
        Vector3 br = new Vector3(x + 1, y, 0f) - center - m_worldOffset;
        Vector3 tr = new Vector3(x + 1, y + 1, 0f) - center - m_worldOffset;
        Vector3 tl = new Vector3(x, y + 1, 0f) - center - m_worldOffset;
        
        Vector3[] verts = new Vector3[4];

        verts[0] = IsoTransform.iso2Screen(bl);
        verts[1] = IsoTransform.iso2Screen(br);
        verts[2] = IsoTransform.iso2Screen(tr);
        verts[3] = IsoTransform.iso2Screen(tl);

        verts[0].z = zToUse;
        verts[1].z = zToUse;
        verts[2].z = zToUse;
        verts[3].z = zToUse;

        return verts;
    }

    /// <summary>
    /// Row-major index: with width 60, cell (5, 2) gives 2 * 60 + 5 = 125.
    /// </summary>
    private ushort ConvertXYToIndex(int x, int y) {
        return (ushort)(y * m_width + x);
    }

    /// <summary>
    /// Inverse of ConvertXYToIndex: with width 60, 125 gives x 125 % 60 = 5 and y 125 / 60 = 2.
    /// </summary>
    public void ConvertIndexToXY(int index, out int x, out int y) {
        x = index % m_width;
        y = index / m_width;
    }
}
