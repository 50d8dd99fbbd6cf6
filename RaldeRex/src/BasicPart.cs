/*
 * Holds the state of one game part: an origin, texture, tint, type tag, several float settings, a
 * deletion flag and a reference back to the game. Update is the only method that changes state,
 * counting its calls and running mrDamper down by the step it is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RaldeRex
{
    public class BasicPart
    {
        public enum eBasicType
        {
            Unassigned = 0,
            Ground, Player
        }

        private int mnUpdates;
        public Vector2            mOrigin;
        public Texture2D          mTexture;
        public Game1              mGame;
        public bool               mbAutoRender;
        public Color              mCol;
        public float              mrDamper;
        public float              mrPan;
        public float              mrVolAtten;
        public eBasicType meType;
        public bool mbReadyForDeletion = false;

        public BasicPart(Game1 lGame)
        {
            mGame        = lGame;
            mnUpdates    = 0;

            mbAutoRender = true;
        }

        public void GeneratePart(Texture2D polygonTexture)
        {

        }

        public void RenderSpecificCol(Vector2 lCameraPos,float lrScale,Color lCol)
        {
        
        }

        public void Render(Vector2 lCameraPos, float lrScale)
        {
        }

        public void Update(float lrStep)
        {
            mnUpdates++;

            // Nothing clamps this, so the value keeps falling below zero; starting at 0.5, three
            // steps of 0.25 leave -0.25.
            mrDamper -= lrStep;
        }

        public void Dispose()
        {

        }
    }
}
