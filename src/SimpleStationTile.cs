/*
 * Builds one station tile, gives it collision boxes that depend on its tile type and on whether
 * ZRotation is zero, and animates or damages it over time. The constructor fills CollisionRects,
 * merges them into CompleteBoundingBox and adds the tile's Life to the engine's StationStatus,
 * which DrainLife later lowers by at most the life that is left. Each unpaused Update spins
 * rotor-like tiles, slides the lift until it hits another tile and then reverses it, swings the
 * gate bolt, and turns the solar wings toward random targets. Once the tile is dead, Update slows
 * its spin and emits smoke at random points inside its boxes. Draw builds a world matrix for each
 * tile type and renders every mesh part with the given effect.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GemChase
{
    /// <summary>
    /// Basisklasse für die einfachen Kacheln, aus der die komplexeren Objekte zusammengesetzt werden.
    /// </summary>
    public class SimpleStationTile : GameObject
    {
        /// <summary>
        /// Ein Normalmap für die SimpleStationTile.
        /// </summary>
        private Texture2D m_NormalMap;
        /// <summary>
        /// Gibt an, ob das Objekt im Laufe des Spieles aktualisiert werden muss.
        /// </summary>
        public bool NeedsUpdates;
        /// <summary>
        /// Startposition des Objektes.
        /// </summary>
        Vector3 StartPosition;


        /// <summary>
        /// Gibt an, wie diese Kachel beim Zusammenbau rotiert werden soll.
        /// </summary>
        internal float ZRotation;
        /// <summary>
        /// Zufällige Startrotation für rotierende Objekte.
        /// </summary>
        float      XRotation;
        /// <summary>
        /// Rotationsgeschwindigkeit für rotierende Objekte.
        /// </summary>
        float      XRotationSpeed;
        /// <summary>
        /// Timer für animierte Elemente, der deren Sequenzen steuert.
        /// </summary>
        float ATimer;
        /// <summary>
        /// Parameter 1 für animierte Elemente.
        /// </summary>
        float AValue1;
        /// <summary>
        /// Parameter 2 für animierte Elemente.
        /// </summary>
        float AValue2;
        /// <summary>
        /// Kacheltyp, z.B Plattform, Rotor oder Brücke
        /// </summary>
        public StationTileType tileType;
        /// <summary>
        /// Position des Bolzens, der ein Tor öffnet.
        /// </summary>
        BoundingBox BoltRect = new BoundingBox();
        /// <summary>
        /// Position, wohin der nächste Rauchpartikel gesetzt werden soll.
        /// </summary>
        Vector3 NextParticlePos = Vector3.Zero;

        /// <summary>
        /// Konstruktor der SimpleStationTile.
        /// </summary>
        /// <param name="manager">Referenz auf den GameObjectManager.</param>
        /// <param name="tiletype">Art des Objektes.</param>
        /// <param name="model">Modelldaten des Modells, genommen vom GameObjectManager.</param>
        /// <param name="colormap">Farbtexturdaten, genommen vom GameObjectManager.</param>
        /// <param name="normalmap">Normaltexturdaten, genommen vom GameObjectManager.</param>
        /// <param name="position">Position des Objektes, auch für die Rotation.</param>
        /// <param name="zrotation">Zusätzliche Z-Rotation.</param>
        public SimpleStationTile(GameObjectManager manager, StationTileType tiletype, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position, float zrotation)
            : base(manager, model,colormap, position)
        {
            // StartPosition is the anchor the gate bolt swings around; Update sets the bolt's
            // coordinate as StartPosition plus an offset rather than adding steps.
            StartPosition = Position;
            ZRotation = zrotation;
            m_NormalMap = normalmap;
            tileType = tiletype;

            // Every box is centred on Position. A ZRotation of exactly 0 picks the X-aligned
            // layout, and any other value picks the same layout with the X and Y extents swapped.
            // Types not listed here, such as sttSolarWings and sttRotatingObject, get no boxes.
            switch (tiletype)
            {
                case StationTileType.sttSimple:
                    // Unit cube: half extents of 0.5 on every axis give a box 1 wide, 1 high and 1
                    // deep.
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
                    break;
                case StationTileType.sttCapsule5Long:
                    if (ZRotation == 0)
                    {
                        // Half extent 2.5 along X gives a capsule 5 units long and 1 unit thick.
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(2.5f, 0.5f, 0.5f), Position + new Vector3(2.5f, 0.5f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 2.5f, 0.5f), Position + new Vector3(0.5f, 2.5f, 0.5f)));
                    }
                    break;
                case StationTileType.sttCylinder:
                    if (ZRotation == 0)
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(2.0f, 0.5f, 0.5f), Position + new Vector3(2.0f, 0.5f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 2.0f, 0.5f), Position + new Vector3(0.5f, 2.0f, 0.5f)));
                    }
                    break;
                case StationTileType.sttLandingZone:
                    // The landing zone is 6 units wide along X and always lies flat, whatever
                    // ZRotation is.
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(3.0f, 0.5f, 0.5f), Position + new Vector3(3.0f, 0.5f, 0.5f)));
                    break;
                case StationTileType.sttSolarWings:
                    // Solar wings only turn while alive; see the ATimer and AValue1 handling in
                    // Update.
                    NeedsUpdates = true;
                    break;
                case StationTileType.sttRotatingObject:
                    // Speeds are in radians per millisecond: 0.001 × 16 ms is 0.016 rad per frame.
                    // The random start angle lies in [0, 7), so tiles of the same type do not spin
                    // in step.
                    XRotationSpeed = 0.001f;
                    XRotation = (float)(m_Manager.random.NextDouble()) * 7.0f;
                    NeedsUpdates = true;
                    break;
                case StationTileType.sttRotor3Long:
                    // At 0.003 rad/ms, a 16 ms frame turns the rotor 0.048 rad.
                    XRotationSpeed = 0.003f;
                    NeedsUpdates = true;
                    XRotation = (float)(m_Manager.random.NextDouble()) * 7.0f;
                    if (ZRotation == 0)
                    {
                        // Three boxes: a hub 3 long in X, a cross piece 2 tall in Y, and a thin
                        // blade 0.5 wide and 7 tall. These boxes stay fixed while XRotation turns
                        // the model.
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(1.5f, 0.5f, 0.5f), Position + new Vector3(1.5f, 0.5f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 1.0f, 0.5f), Position + new Vector3(0.5f, 1.0f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.25f, 3.5f, 0.5f), Position + new Vector3(0.25f, 3.5f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 1.5f, 0.5f), Position + new Vector3(0.5f, 1.5f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(1.0f, 0.5f, 0.5f), Position + new Vector3(1.0f, 0.5f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(3.5f, 0.25f, 0.5f), Position + new Vector3(3.5f, 0.25f, 0.5f)));
                    }
                    break;
                case StationTileType.sttCapsule7:
                    // The fastest spinner: 0.013 rad/ms is about 0.21 rad in a 16 ms frame.
                    XRotationSpeed = 0.013f;
                    NeedsUpdates = true;
                    XRotation = (float)(m_Manager.random.NextDouble()) * 7.0f;

                    if (ZRotation == 0)
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(1.5f, 0.3f, 0.5f), Position + new Vector3(1.5f, 0.3f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.6f, 0.5f), Position + new Vector3(0.5f, 0.6f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.3f, 1.5f, 0.5f), Position + new Vector3(0.3f, 1.5f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.6f, 0.5f, 0.5f), Position + new Vector3(0.6f, 0.5f, 0.5f)));
                    }
                    break;

                case StationTileType.sttPlatform7Width:
                    // A flat platform 7 by 7 in X and Z, only 1 unit thick in Y.
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(3.5f, 0.5f, 3.5f), Position + new Vector3(3.5f, 0.5f, 3.5f)));
                    break;
                case StationTileType.sttTower2:
                    // Base beam 4 long. The next boxes run up the tower: a lower block from Y 0 to
                    // 2.5, a shaft from −0.5 to 12, and a top piece from Y 11.3 to 12.7.
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(2.0f, 0.5f, 0.5f), Position + new Vector3(2.0f, 0.5f, 0.5f)));

                    CollisionRects.Add(new BoundingBox(Position - new Vector3(1.0f, 0.0f, 0.5f), Position + new Vector3(1.0f, 2.5f, 1.5f)));
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(0.7f, 0.5f, 0.5f), Position + new Vector3(0.7f, 12.0f, 1.5f)));
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(1.2f, -11.3f, 0.5f), Position + new Vector3(1.2f, 12.7f, 1.5f)));
                    break;

                case StationTileType.sttBigRing:
                    // Set before the sum below, so a big ring adds 400 to StationStatus instead of
                    // the default life.
                    Life = 400;
                    // A long bar 16 wide, then two end blocks: one from X −9.5 to −7.5, the other
                    // from X 7.3 to 9.3, each 2.4 tall.
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(8.0f, 0.5f, 0.5f), Position + new Vector3(8.0f, 0.5f, 1.0f)));
                    CollisionRects.Add(new BoundingBox(Position - new Vector3(9.5f, 1.2f, 0.5f), Position - new Vector3(7.5f, -1.2f, -1.5f)));
                    CollisionRects.Add(new BoundingBox(Position + new Vector3(7.3f, -1.2f, -0.5f), Position + new Vector3(9.3f, 1.2f, 1.5f)));
                    break;
                case StationTileType.sttCylinderWithObjectInMiddle:
                    if (ZRotation == 0)
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(2.0f, 0.5f, 0.5f), Position + new Vector3(2.0f, 0.5f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.8f, 0.5f), Position + new Vector3(0.5f, 0.8f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 2.0f, 0.5f), Position + new Vector3(0.5f, 2.0f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.8f, 0.5f, 0.5f), Position + new Vector3(0.8f, 0.5f, 0.5f)));
                    }
                    break;
                case StationTileType.sttGateWithBolt:
                    if (ZRotation == 0)
                    {
                        // Two posts, from X −2.5 to −1.5 and from X 1.5 to 2.5, leave a 3-unit gap
                        // in the middle; the rotated case puts the same posts along Y.
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(2.5f, 0.5f, 0.5f), Position - new Vector3(1.5f, -0.5f, -0.5f)));
                        CollisionRects.Add(new BoundingBox(Position + new Vector3(1.5f, -0.5f, -0.5f), Position + new Vector3(2.5f, 0.5f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 2.5f, 0.5f), Position + new Vector3(0.5f, -1.5f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, -1.5f, 0.5f), Position + new Vector3(0.5f, 2.5f, 0.5f)));
                    }
                    break;
                case StationTileType.sttGateBolt:
                    // The bolt starts at a random offset AValue1 in [−2, 2) and moves 0.001 units
                    // per millisecond (AValue2), so one full sweep across the 4 units takes 4000
                    // ms.
                    NeedsUpdates = true;
                    StartPosition = Position;
                    AValue1 = (float)(-2.0 + m_Manager.random.NextDouble() * 4);
                    AValue2 = 0.001f;
                    if (ZRotation == 0)
                    {
                        // BoundingBox is a struct, so the list gets a copy. Update therefore
                        // rebuilds BoltRect and re-adds it instead of editing the stored entry.
                        BoltRect = new BoundingBox(Position - new Vector3(0.5f, 0.1f, 0.5f), Position + new Vector3(0.5f, 0.1f, 0.5f));
                        CollisionRects.Add(BoltRect);
                    }
                    else
                    {
                        BoltRect = new BoundingBox(Position - new Vector3(0.1f, 0.5f, 0.5f), Position + new Vector3(0.1f, 0.5f, 0.5f));
                        CollisionRects.Add(BoltRect);
                    }
                    break;
                case StationTileType.sttLift:
                    NeedsUpdates = true;
                    // Lift speed in units per millisecond: a 16 ms frame moves it 0.04 units along
                    // X, or along Y when rotated.
                    AValue1 = 0.0025f;
                    if (ZRotation == 0)
                    {
                        // Two side rails, from X −1.7 to −1.3 and from X 1.3 to 1.7. The first
                        // Update replaces them with the wider pair from UpdateColRects.
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(1.7f, 1.3f, 0.5f), Position + new Vector3(-1.3f, 1.3f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(-1.3f, 1.3f, 0.5f), Position + new Vector3(1.7f, 1.3f, 0.5f)));
                    }
                    else
                    {
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(1.3f, 1.7f, 0.5f), Position + new Vector3(1.3f, -1.3f, 0.5f)));
                        CollisionRects.Add(new BoundingBox(Position - new Vector3(1.3f, -1.3f, 0.5f), Position + new Vector3(1.3f, 1.7f, 0.5f)));
                    }
                    break;
            }
            // The union of all boxes is the broad-phase box that BroadCollision tests first. For
            // tiles with no boxes, CompleteBoundingBox is left as it was.
            for(int i=0;i<CollisionRects.Count;i++)
            {
                BoundingBox rect = CollisionRects[i];
                BoundingBox.CreateMerged(ref CompleteBoundingBox, ref rect, out CompleteBoundingBox);
            }
            // StationStatus becomes the sum of Life over every tile built; DrainLife subtracts
            // from this total.
            m_Manager.m_Engine.StationStatus += Life;
        }
        /// <summary>
        /// Nimmt ein Objekt aus der GO-Liste als Argument entgegen. Schaut, ob die Objekte sich wirklich berühren.
        /// </summary>
        bool DetailCollision(int index)
        {
            // Tests every pair, one box from this tile and one from the other, so a tile with n
            // boxes against one with m boxes costs up to n×m intersection tests.
            for (int i = 0; i < CollisionRects.Count; i++)
            {
                for (int j = 0; j < m_Manager.GameObjects[index].CollisionRects.Count; j++)
                {
                    // Returns on the first overlapping pair.
                    if(CollisionRects[i].Intersects(m_Manager.GameObjects[index].CollisionRects[j]))
                        return true;
                }
            }
            // No pair overlaps, or one of the two tiles has no boxes.
            return false;
        }
        /// <summary>
        /// "Grobe" Kollisionsabfrage, die die Baugruppen-Rechtecke überprüft.
        /// </summary>
        bool BroadCollision()
        {
            // Only other SimpleStationTiles count; the identity check stops a tile from colliding
            // with itself.
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {

                if (m_Manager.GameObjects[i] is SimpleStationTile && m_Manager.GameObjects[i] != this)
                {
                    for (int j = 0; j < m_Manager.GameObjects[i].CollisionRects.Count;j++)
                    {
                        // The cheap test of the merged box against each single box gates the
                        // pairwise DetailCollision. DetailCollision is called again for every box
                        // of the other tile that passes this test.
                        if(CompleteBoundingBox.Intersects(m_Manager.GameObjects[i].CollisionRects[j]))
                        {
                            if (DetailCollision(i)==true)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Abfrage aller Kollisionen mit anderen Stationskacheln.
        /// </summary>
        bool TestCollision()
        {
            // At present the only collision source is BroadCollision against other station tiles.
            if(BroadCollision())
                return true;
            return false;
        }
        /// <summary>
        /// Updatet die Kollisionsrechtecke des beweglichen Lifts.
        /// </summary>
        void UpdateColRects()
        {
            // The boxes are recreated from the current Position each time. For ZRotation 0 the
            // rails run from X −2.5 to −2.1 and from 2.1 to 2.5, and are 4.6 tall.
            if (ZRotation == 0)
            {
                CollisionRects.Clear();
                CollisionRects.Add(new BoundingBox(Position - new Vector3(2.5f, 2.3f, 0.5f), Position + new Vector3(-2.1f, 2.3f, 0.5f)));
                CollisionRects.Add(new BoundingBox(Position - new Vector3(-2.1f, 2.3f, 0.5f), Position + new Vector3(2.5f, 2.3f, 0.5f)));
            }
            else
            {
                CollisionRects.Clear();
                CollisionRects.Add(new BoundingBox(Position - new Vector3(2.3f, 2.5f, 0.5f), Position + new Vector3(2.3f, -2.1f, 0.5f)));
                CollisionRects.Add(new BoundingBox(Position - new Vector3(2.3f, -2.1f, 0.5f), Position + new Vector3(2.3f, 2.5f, 0.5f)));
            }
        }
        /// <summary>
        /// Bewegt die Objekte, die NeedsUpdates auf true gesetzt haben.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A pause freezes every animation here, including the smoke of dead tiles.
            if (m_Manager.m_Engine.GameIsPaused)
                return;
            // Milliseconds since the last frame; every speed in this class is scaled by it.
            int time = gameTime.ElapsedGameTime.Milliseconds;
            if (tileType == StationTileType.sttRotatingObject || tileType == StationTileType.sttRotor3Long || tileType == StationTileType.sttCapsule7)
            {
                XRotation += XRotationSpeed * time;
            }
            // Move first, then test; if the new position collides, undo the same step and flip the
            // sign of AValue1. With 0.0025 and 16 ms, the lift steps +0.04 units, and after a hit
            // it steps −0.04 from the next frame on.
            if (tileType == StationTileType.sttLift)
            {
                if (ZRotation == 0)
                    Position.X += AValue1 * time;
                else
                    Position.Y += AValue1 * time;
                // The boxes must follow Position before TestCollision, or the test would use last
                // frame's position.
                UpdateColRects();
                if (TestCollision())
                {
                    if (ZRotation == 0)
                        Position.X -= AValue1 * time;
                    else
                        Position.Y -= AValue1 * time;
                    AValue1 *= -1.0f;
                    // Rebuilt after moving back, so the boxes match the position that was
                    // restored.
                    UpdateColRects();
                }
                for (int i = 0; i < CollisionRects.Count; i++)
                {
                    BoundingBox rect = CollisionRects[i];
                    // Merging into the existing box means CompleteBoundingBox only grows, covering
                    // every position the lift has reached.
                    BoundingBox.CreateMerged(ref CompleteBoundingBox, ref rect, out CompleteBoundingBox);
                }
            }

            if (tileType == StationTileType.sttGateBolt)
            {
                // Ping-pong between −2 and 2: at 1.9995 with AValue2 0.001 and 16 ms, the sum
                // 2.0155 is clamped to 2 and AValue2 turns to −0.001.
                AValue1 += AValue2 * time;
                if (AValue1 > 2.0f) { AValue1 = 2.0f; AValue2 *= -1; }
                if(AValue1 < -2.0f) { AValue1 = -2.0f; AValue2 *= -1; }
                if (ZRotation == 0)
                {
                    Position.X = StartPosition.X + AValue1;
                }
                else
                {
                    Position.Y = StartPosition.Y + AValue1;
                }
                if (ZRotation == 0)
                {
                    BoltRect.Min = Position - new Vector3(0.5f, 0.1f, 0.5f);
                    BoltRect.Max = Position + new Vector3(0.5f, 0.1f, 0.5f);
                }
                else
                {
                    BoltRect.Min = Position - new Vector3(0.1f, 0.5f, 0.5f);
                    BoltRect.Max = Position + new Vector3(0.1f, 0.5f, 0.5f);
                }
                // The stored copy is replaced, so the bolt's only collision box follows its
                // current position.
                CollisionRects.Clear();
                CollisionRects.Add(BoltRect);
            }
            if (IsAlive)
            {
                if (tileType == StationTileType.sttSolarWings)
                {
                    // ATimer counts down in seconds (0.001 per ms). It starts at 0, so the first
                    // living Update picks a target at once.
                    ATimer -= 0.001f*time;
                    if (ATimer <= 0)
                    {
                        // A new target every 4 to 18 seconds (Next(15) gives 0 to 14), with a
                        // target angle in [0, 2π).
                        ATimer = m_Manager.random.Next(15) + 4;
                        AValue1 = (float)(m_Manager.random.NextDouble() * Math.PI * 2.0);
                    }

                    // Each frame covers the share 0.001×time of the remaining gap: with 16 ms the
                    // angle moves 1.6% closer to AValue1. Draw uses only the cosine of this value.
                    ZRotation = MathHelper.Lerp(ZRotation, AValue1, 0.001f*time);
                }
            }
            else
            {
                if (tileType == StationTileType.sttRotatingObject || tileType == StationTileType.sttRotor3Long || tileType == StationTileType.sttCapsule7)
                {
                    // Dead spinners slow down in the same proportional way, so they near zero
                    // speed without stopping in one step.
                    XRotationSpeed = MathHelper.Lerp(XRotationSpeed, 0.0f, 0.001f*time);
                }
                // This timer runs ten times faster than the solar-wing one: a reset value of 3.5
                // gives a burst after 350 ms.
                ATimer -= 0.01f * time;
                if (ATimer <= 0)
                {
                    // A random box is chosen, then a random point inside it along each axis, so
                    // the smoke rises from the tile's own shape.
                    int rectIndex = m_Manager.random.Next(CollisionRects.Count);
                    NextParticlePos.X = CollisionRects[rectIndex].Min.X + (float)(m_Manager.random.NextDouble()) * (CollisionRects[rectIndex].Max.X - CollisionRects[rectIndex].Min.X);
                    NextParticlePos.Y = CollisionRects[rectIndex].Min.Y + (float)(m_Manager.random.NextDouble()) * (CollisionRects[rectIndex].Max.Y - CollisionRects[rectIndex].Min.Y);
                    NextParticlePos.Z = CollisionRects[rectIndex].Min.Z + (float)(m_Manager.random.NextDouble()) * (CollisionRects[rectIndex].Max.Z - CollisionRects[rectIndex].Min.Z);

                    m_Manager.m_Engine.Particles.AddAnimParticle(1, NextParticlePos,m_Manager.random.Next(100), 0.0f, 100, 0, 3.0f);
                    m_Manager.SmokeParticles.AddParticle(NextParticlePos, Vector3.Up * 2.0f);
                    // The next burst comes 300 to 400 ms later.
                    ATimer = 3.0f + (float)m_Manager.random.NextDouble();
                }
            }
        }
        /// <summary>
        /// Schädigt ein Modell der Station
        /// </summary>
        /// <param name="amount">Wie sehr das Modell beschädigt werden soll.</param>
        public override void DrainLife(float amount)
        {
            // Only the life still left is taken from the station total: with Life 30 and amount 50
            // the total drops by 30, and with Life already at or below 0 it drops by 0. This must
            // run before base.DrainLife changes Life.
            m_Manager.m_Engine.StationStatus -= MathHelper.Min(amount, MathHelper.Max(Life, 0));
            base.DrainLife(amount);
        }
        /// <summary>
        /// Lässt ein Objekt der Station sterben.
        /// </summary>
        public override void Die()
        {
            base.Die();
            // Only explosions within 20 units of the player are heard; the sound index is 4, 5 or
            // 6.
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                    m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1);
            m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0.0f, 100, 0, 3.0f + (float)(m_Manager.random.NextDouble() * 4.0));
            // The bound is drawn again on every check, so between three and seven debris pieces
            // appear, each at a random point in the first collision box.
            for (int i = 0; i < m_Manager.random.Next(5) + 3; i++)
            {
                float xpos = MathHelper.Lerp(CollisionRects[0].Min.X, CollisionRects[0].Max.X, (float)m_Manager.random.NextDouble());
                float ypos = MathHelper.Lerp(CollisionRects[0].Min.Y, CollisionRects[0].Max.Y, (float)m_Manager.random.NextDouble());
                float zpos = MathHelper.Lerp(CollisionRects[0].Min.Z, CollisionRects[0].Max.Z, (float)m_Manager.random.NextDouble());
                m_Manager.CreateStationDebris(new Vector3(xpos,ypos,zpos));
            }
        }

        /// <summary>
        /// Zeichnet ein gegebenes Modell.
        /// </summary>
        public override void Draw(Effect effect)
        {
            if (tileType == StationTileType.sttRotatingObject || tileType == StationTileType.sttRotor3Long || tileType == StationTileType.sttCapsule7)
            {
                // XNA multiplies row vectors, so the model first spins about its own X axis, then
                // gets its build rotation about Z, then moves to Position.
                m_WorldMatrix = Matrix.CreateRotationX(XRotation) * Matrix.CreateRotationZ(ZRotation) * Matrix.CreateTranslation(Position);
                effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
                effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            }
            else if (tileType == StationTileType.sttSolarWings)
            {
                // Cosine folds the lerped angle into a swing of ±0.5 rad, so the wings rock within
                // that range whatever target was drawn.
                m_WorldMatrix = Matrix.CreateRotationZ((float)Math.Cos(ZRotation) * 0.5f) * Matrix.CreateTranslation(Position);
                effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
                effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            }
            else
            {
                m_WorldMatrix = Matrix.CreateRotationZ(ZRotation) * Matrix.CreateTranslation(Position);
                effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);

                effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            }
            // The textures and colour are set once for all passes and mesh parts that follow.
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {

                // Each pass is applied before its draws, and every mesh part is drawn again for
                // every pass of the current technique.
                effect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        // Buffers are bound per mesh part; VertexOffset, StartIndex and
                        // PrimitiveCount pick that part's range out of the shared buffers.
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;

                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[j].MeshParts[k].VertexOffset, 0, m_Model.Meshes[j].MeshParts[k].NumVertices, m_Model.Meshes[j].MeshParts[k].StartIndex, m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }
            }
        }
    }
}
