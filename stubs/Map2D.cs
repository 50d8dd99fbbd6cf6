// Stand-in for the Mappy map editor's XNA loader (Mappy_Map2D), which can't be had: a map is a
// grid of tile numbers, read by the content reader below from an .xnb that holds the map's width
// and height in tiles, the tile size in pixels, then one Int32 tile number per cell, row by row.
using Microsoft.Xna.Framework.Content;

namespace Mappy_Map2D
{
    public class Map2D
    {
        public int MapWidth;
        public int MapHeight;
        public int TileWidth;
        public int TileHeight;
        public int[] maTiles;

        /// <summary>The tile number at a cell, or 0 (no tile) off the map.</summary>
        public int GetTile(int lnX, int lnY)
        {
            if (lnX < 0 || lnY < 0 || lnX >= MapWidth || lnY >= MapHeight)
            {
                return 0;
            }
            return maTiles[lnY * MapWidth + lnX];
        }
    }

    public class Map2DReader : ContentTypeReader<Map2D>
    {
        protected override Map2D Read(ContentReader input, Map2D existingInstance)
        {
            Map2D lMap = new Map2D();
            lMap.MapWidth = input.ReadInt32();
            lMap.MapHeight = input.ReadInt32();
            lMap.TileWidth = input.ReadInt32();
            lMap.TileHeight = input.ReadInt32();
            lMap.maTiles = new int[lMap.MapWidth * lMap.MapHeight];
            for (int i = 0; i < lMap.maTiles.Length; i++)
            {
                lMap.maTiles[i] = input.ReadInt32();
            }
            return lMap;
        }
    }
}
