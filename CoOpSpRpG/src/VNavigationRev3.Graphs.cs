/*
 * Draws the screen's status graphs from fields it only reads: a four-point heat plot with
 * connecting edges, four cropped capacity bars, twelve capacitor dots, stat and count text, and up
 * to four fill bars for shield, integrity, engine and thruster ratios. Every sprite alpha is
 * multiplied by uiAlphaPhase, so the whole panel fades together. All sprite work runs inside one
 * Immediate SpriteBatch that must be ended before the capacitor triangle strip is drawn through
 * the custom GraphTechnique effect, because both use the same graphics device.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public partial class VNavigationRev3:Screen
    {
        private void drawGraphs(SpriteBatch batch)
        {
            // Immediate mode sends each Draw to the device as it is called, so later draws in this
            // method land on top of earlier ones.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, null);
            //heat
            batch.Draw(SCREEN_MANAGER.MenuArt[184], heatUnderPos, null, Color.White * uiAlphaPhase, 0f, new Vector2(SCREEN_MANAGER.MenuArt[184].Width, SCREEN_MANAGER.MenuArt[184].Height), 1f * CONFIG.uiScale, SpriteEffects.None, 1f);

            //capacity
            batch.Draw(SCREEN_MANAGER.MenuArt[192], capacityUnderPos, null, Color.White * uiAlphaPhase, 0f, new Vector2(SCREEN_MANAGER.MenuArt[192].Width, SCREEN_MANAGER.MenuArt[192].Height), 1f * CONFIG.uiScale, SpriteEffects.None, 1f);

            // The reactor marker slides left as reactorCountCurrent grows: 0 puts it 9 px left of
            // heatUnderPos and 1 puts it 111*uiScale px left, which is the same horizontal mapping
            // the heat points use.
            batch.Draw(SCREEN_MANAGER.MenuArt[195], heatUnderPos - new Vector2(9f+reactorCountCurrent*(111f*CONFIG.uiScale-9f),10), null, Color.White * uiAlphaPhase, 0f, new Vector2(8, SCREEN_MANAGER.MenuArt[195].Height), 1f * CONFIG.uiScale, SpriteEffects.None, 1f);

            // If anything in the text block throws, for example when currentShip is null, the
            // catch drops the remaining text for this frame and the rest of the graph still draws.
            try
            {
                // The signature value is signitureRadius scaled by tempVis and rounded; for
                // example 40 and 0.5 give "Sig: 20".
                string statDisp = "Sig: " + Math.Round(PLAYER.currentShip.signitureRadius * PLAYER.currentShip.tempVis) + "\nScan: " + Math.Round(PLAYER.currentShip.scanRange);
                batch.DrawString(SCREEN_MANAGER.FF10, statDisp, heatUnderPos - new Vector2(120 * CONFIG.uiScale, 230 * CONFIG.uiScale), new Color(84, 110, 112) * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1);
                batch.DrawString(SCREEN_MANAGER.FF10, reactorsCurrentCount.ToString(), heatUnderPos - new Vector2(16 +reactorCountCurrent*(111f * CONFIG.uiScale - 15), 12*CONFIG.uiScale), new Color(100, 0, 0) * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1);
                batch.DrawString(SCREEN_MANAGER.FF10, reactorsCount.ToString(), heatUnderPos - new Vector2(100 * CONFIG.uiScale, 189 * CONFIG.uiScale), new Color(84, 110, 112) * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1);
            }
            catch { }
            // Each component of heatGraphCurrent gives one point's distance left of heatUnderPos,
            // and each point sits on a fixed row 31, 71, 111 or 151 scaled units up. With uiScale
            // 1 and X = 0.5, the point is 9 + 0.5*102 = 60 px left.
            Vector2 heatCpos = heatUnderPos - new Vector2(9f + heatGraphCurrent.X * (111f * CONFIG.uiScale - 9f), 31 * CONFIG.uiScale);
            Vector2 heatHpos = heatUnderPos - new Vector2(9f + heatGraphCurrent.Y * (111f * CONFIG.uiScale - 9f), 71 * CONFIG.uiScale);
            Vector2 heatEpos = heatUnderPos - new Vector2(9f + heatGraphCurrent.Z * (111f * CONFIG.uiScale - 9f), 111 * CONFIG.uiScale);
            Vector2 heatTpos = heatUnderPos - new Vector2(9f + heatGraphCurrent.W * (111f * CONFIG.uiScale - 9f), 151 * CONFIG.uiScale);

            // Edges use alpha 0.35, so they stay fainter than the dots drawn over them.
            Color heatDotEdgeColor = new Color(1, 1, 1, 0.35f);

            // Each edge sprite is anchored at its start point with origin (0,1). It is rotated by
            // atan2 of the vector to the next point and stretched along X by the distance between
            // the two points.
            batch.Draw(SCREEN_MANAGER.MenuArt[187], heatCpos, null, heatDotEdgeColor * uiAlphaPhase, (float)Math.Atan2(heatHpos.Y - heatCpos.Y, heatHpos.X - heatCpos.X), new Vector2(0, 1f), new Vector2(Vector2.Distance(heatCpos, heatHpos), 1), SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[187], heatHpos, null, heatDotEdgeColor * uiAlphaPhase, (float)Math.Atan2(heatEpos.Y - heatHpos.Y, heatEpos.X - heatHpos.X), new Vector2(0, 1f), new Vector2(Vector2.Distance(heatHpos, heatEpos), 1), SpriteEffects.None, 1f);
            // The last edge uses a different texture at half length, so it stops midway toward the
            // fourth point; points 40 px apart give a 20 px segment.
            batch.Draw(SCREEN_MANAGER.MenuArt[188], heatEpos, null, heatDotEdgeColor * uiAlphaPhase, (float)Math.Atan2(heatTpos.Y - heatEpos.Y, heatTpos.X - heatEpos.X), new Vector2(0, 1f), new Vector2(Vector2.Distance(heatEpos, heatTpos) / 2f, 1), SpriteEffects.None, 1f);

            // The dots are drawn after the edges so they cover the line ends, and they use scale 1
            // whatever uiScale is.
            batch.Draw(SCREEN_MANAGER.MenuArt[185], heatCpos, null, Color.White * uiAlphaPhase, 0f, heatCdotOrigin, 1f, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[185], heatHpos, null, Color.White * uiAlphaPhase, 0f, heatCdotOrigin, 1f, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[185], heatEpos, null, Color.White * uiAlphaPhase, 0f, heatCdotOrigin, 1f, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[186], heatTpos, null, Color.White * uiAlphaPhase, 0f, heatCdotOrigin, 1f, SpriteEffects.None, 1f);
            //cap


            batch.Draw(SCREEN_MANAGER.MenuArt[189], capacityUnderLeft + new Vector2(4, -6) * CONFIG.uiScale, new Rectangle(0, 0, (int)(29 * capacityCatCurrent.W), 5), Color.White * uiAlphaPhase, 0f, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
            // The source rectangle crops each texture to 29 times its fraction, truncated, so Z =
            // 0.5 shows 14 of 29 px. The bars sit at x offsets 4, 33, 62 and 91 in the order W, Z,
            // Y, X, so X is rightmost.
            batch.Draw(SCREEN_MANAGER.MenuArt[190], capacityUnderLeft + new Vector2(33, -6) * CONFIG.uiScale, new Rectangle(0, 0, (int)(29 * capacityCatCurrent.Z), 5), Color.White * uiAlphaPhase, 0f, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[190], capacityUnderLeft + new Vector2(62, -6) * CONFIG.uiScale, new Rectangle(0, 0, (int)(29 * capacityCatCurrent.Y), 5), Color.White * uiAlphaPhase, 0f, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[191], capacityUnderLeft + new Vector2(91, -6) * CONFIG.uiScale, new Rectangle(0, 0, (int)(29 * capacityCatCurrent.X), 5), Color.White * uiAlphaPhase, 0f, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);

            // The dots are 10*uiScale apart, and a value from 0 to 1 lifts a dot up to 25*uiScale
            // above a 6*uiScale baseline; at scale 1, q = 3 with value 0.4 lands 34 px right and
            // 16 px up. Counting down draws dot 0 last, on top.
            for (int q = 11; q >= 0; q--)
                batch.Draw(SCREEN_MANAGER.MenuArt[193], capacityUnderLeft - new Vector2(-q * 10 * CONFIG.uiScale - 4, capacitorsArrayCurrent[q] * 25f * CONFIG.uiScale + 6*CONFIG.uiScale), null, Color.White * uiAlphaPhase, 0f, capacityDotOrigin, 1f, SpriteEffects.None, 1f);

            // This marker follows the height of the last capacitor, index 11, so
            // capacitorsArrayCurrent must hold at least twelve entries.
            batch.Draw(SCREEN_MANAGER.MenuArt[194], capacityUnderPos - new Vector2(0, capacitorsArrayCurrent[11] * 25f * CONFIG.uiScale + 6), null, Color.White * uiAlphaPhase, 0f, new Vector2(14, 5.5f), 1f * CONFIG.uiScale, SpriteEffects.None, 1f);

            if (PLAYER.currentShip != null)//shitty subsys bars 2
            {
                float val;
                float bonus=0f;
                int yOffset = -8;
                Rectangle sRec;
                // Checking that the cap is above zero skips the bar and avoids a division by zero
                // when the subsystem has no capacity.
                if (PLAYER.currentShip.shieldCap > 0)
                {
                    val = PLAYER.currentShip.shieldReserve / PLAYER.currentShip.shieldCap;
                    // A ratio above 1 first draws a 5-high overflow strip for the excess, then
                    // clamps the main bar to full. For example, reserve 150 and cap 100 give a
                    // 60-wide blue strip under a 120-wide cyan bar at scale 1.
                    if (val > 1f)
                    {
                        bonus = val - 1;
                        val = 1f;
                        sRec = new Rectangle(0, 0,(int)(120 * bonus * CONFIG.uiScale), (int)(5 * CONFIG.uiScale));
                        // Bars grow leftward: the x offset is minus 4 minus the width, so the
                        // right edge stays fixed near shittyShieldBarPos.
                        batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.Blue * uiAlphaPhase, 0, Vector2.Zero, 1f*CONFIG.uiScale, SpriteEffects.None, 1f);
                    }
                    // The main bar is drawn one row lower and 3 high, after the overflow strip, so
                    // the strip shows above and below it.
                    yOffset++;
                    sRec = new Rectangle(0, 0,(int)(120 * val * CONFIG.uiScale), (int)(3 * CONFIG.uiScale));
                    batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.Cyan * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                }
                // Each row advances by a truncated 6*uiScale. A skipped bar also skips its
                // increment, so the rows after it sit one pixel higher.
                yOffset += (int)(6*CONFIG.uiScale);
                if (PLAYER.currentShip.engineCap > 0)
                {
                    // The integrity ratio uses the same overflow scheme, with an orange strip and
                    // col_integrity for the main bar.
                    val = PLAYER.currentShip.integrity / PLAYER.currentShip.integrityCap;
                    if (val > 1f)
                    {
                        bonus = val - 1;
                        val = 1f;
                        sRec = new Rectangle(0, 0, (int)(120 * bonus * CONFIG.uiScale), (int)(5 * CONFIG.uiScale));
                        batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.Orange * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                    }
                    yOffset++;
                    sRec = new Rectangle(0, 0, (int)(120 * val * CONFIG.uiScale), (int)(3 * CONFIG.uiScale));
                    batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset),sRec,col_integrity * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                }
                yOffset += (int)(6 * CONFIG.uiScale);
                if (PLAYER.currentShip.engineCap > 0)
                {
                    // The engine row repeats the pattern with an orange overflow strip and a dark
                    // orange main bar.
                    val = PLAYER.currentShip.engineEnergy / PLAYER.currentShip.engineCap;
                    if (val > 1f)
                    {
                        bonus = val - 1;
                        val = 1f;
                        sRec = new Rectangle(0, 0, (int)(120 * bonus * CONFIG.uiScale), (int)(5 * CONFIG.uiScale));
                        batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.Orange * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                    }
                    yOffset++;
                    sRec = new Rectangle(0, 0, (int)(120 * val * CONFIG.uiScale), (int)(3 * CONFIG.uiScale));
                    batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.DarkOrange * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                }
                yOffset += (int)(6 * CONFIG.uiScale);
                if (PLAYER.currentShip.thrusterCap > 0)
                {
                    // The thruster row draws white overflow over a light gray bar.
                    val = PLAYER.currentShip.thrusterEnergy / PLAYER.currentShip.thrusterCap;
                    if (val > 1f)
                    {
                        bonus = val - 1;
                        val = 1f;
                        sRec = new Rectangle(0, 0, (int)(120 * bonus * CONFIG.uiScale), (int)(5 * CONFIG.uiScale));
                        batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.White * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                    }
                    yOffset++;
                    sRec = new Rectangle(0, 0, (int)(120 * val * CONFIG.uiScale), (int)(3 * CONFIG.uiScale));
                    batch.Draw(SCREEN_MANAGER.white, shittyShieldBarPos + new Vector2((-4 - sRec.Width) * CONFIG.uiScale, yOffset), sRec, Color.LightGray * uiAlphaPhase, 0, Vector2.Zero, 1f * CONFIG.uiScale, SpriteEffects.None, 1f);
                }
            }
            // Ending the batch flushes its device state before the custom effect takes over the
            // device.
            batch.End();

            //shader work

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["GraphTechnique"];
            // The shader offset uses an unscaled 4 for x but a scaled -6 for y, matching where the
            // first capacity bar begins.
            SCREEN_MANAGER.spriteBasicOffset.SetValue(capacityUnderLeft + new Vector2(4, -6 * CONFIG.uiScale));
            // With culling off, the strip's triangles show whatever their winding. This rasterizer
            // state stays set on the device after the method returns.
            SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in SCREEN_MANAGER.spriteBasic.CurrentTechnique.Passes)
            {
                pass.Apply();
                SCREEN_MANAGER.Device.SetVertexBuffer(capacitorVertexBuffer);
                // A triangle strip with 22 primitives reads 24 vertices, which is two per
                // capacitor across twelve capacitors. capacitorVertexBuffer must hold at least
                // that many.
                SCREEN_MANAGER.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 11 * 2);
            }
        }
    }
}
