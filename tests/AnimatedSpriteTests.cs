/*
 * Loads an animation set inside a running Game1 and checks both what was parsed and which frame
 * the sprite draws as time passes. The script waits for the title screen, so the game is past its
 * loading, then renders the sprite into a small render target and reads back one pixel, whose
 * colour tells which frame is on show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static RaldeRex.Tests.TestGame;

namespace RaldeRex.Tests
{
    public class AnimatedSpriteTests
    {
        /// <summary>
        /// Content/TestAnim: "run" is three looping frames (red, green, blue), "jump" two frames
        /// that hold (yellow, white), each 16 pixels square on the sheet.
        /// </summary>
        [Fact]
        public void LoadsAnAnimationSetAndPlaysItFrameByFrame()
        {
            NewGameSession();
            // Any relative path read during this test then resolves against the folder the tests
            // run from.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (Game1 lGame = new Game1())
            {
                Run(lGame, Script());

                IEnumerable<object> Script()
                {
                    yield return Until(() => lGame.mPressStart != null && lGame.mPressStart.mActive);
                    AnimationData lData = new AnimationData(lGame, "TestAnim");
                    lData.Load();
                    Assert.Equal(2, lData.mAnimations.Count);
                    Assert.Equal("jump", lData.mAnimations[1].mName);
                    // The second animation starts one 16-pixel row down the sheet.
                    Assert.Equal(new Vector2(0, 16), lData.mAnimations[1].mTopLeft);

                    AnimatedSprite lSprite = new AnimatedSprite(lGame, lData);
                    RenderTarget2D lTarget = new RenderTarget2D(lGame.GraphicsDevice, 16, 16);
                    // The target is cleared to transparent before each draw, so the top-left pixel
                    // can only hold a colour from the frame drawn now; the target is unset before
                    // its pixels are read back.
                    Color Shown()
                    {
                        lGame.GraphicsDevice.SetRenderTarget(lTarget);
                        lGame.GraphicsDevice.Clear(Color.Transparent);
                        lGame.mSpriteBatch.Begin();
                        lSprite.Draw(new Vector2(10, 10), new Vector2(10, 10));
                        lGame.mSpriteBatch.End();
                        lGame.GraphicsDevice.SetRenderTarget(null);
                        Color[] laPixels = new Color[16 * 16];
                        lTarget.GetData(laPixels);
                        return laPixels[0];
                    }

                    // Each 0.1 s step is expected to move one frame: 0.1 gives green (Color.Lime),
                    // 0.2 blue, and 0.3 wraps back to red because "run" loops.
                    Assert.Equal(Color.Red, Shown());
                    lSprite.Update(0.1f);
                    Assert.Equal(Color.Lime, Shown());
                    lSprite.Update(0.1f);
                    lSprite.Update(0.1f);
                    Assert.Equal(Color.Red, Shown());

                    // Switching animation shows the new one's first frame at once, before any
                    // Update.
                    lSprite.setAnimation("jump");
                    Assert.Equal(Color.Yellow, Shown());
                    // Three 0.2 s steps run well past the second frame, yet white stays: "jump"
                    // holds its last frame instead of wrapping to yellow.
                    for (int i = 0; i < 3; i++)
                    {
                        lSprite.Update(0.2f);
                    }
                    Assert.Equal(Color.White, Shown());
                }
            }
        }
    }
}
