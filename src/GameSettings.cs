/*
 * Holds the game's configuration as public fields with built-in defaults: a media path and window
 * title, motion constants, two lighting presets, a 41-entry level table, and keyboard bindings for
 * two players. Save writes the whole object as XML with XmlSerializer, and the static Load reads
 * such a file back into a new instance instead of changing an existing one. XmlSerializer creates
 * the object through its parameterless constructor before filling in what the file contains, so
 * any field missing from a loaded file keeps the default assigned here. The nested ShipLighting
 * and LevelData structs expose public fields, which the serializer needs in order to write and
 * read them.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Spacewar
{
    /// <summary>
    /// This contains basic configuration for the game.  It can be
    /// serialized to or from an xml file.
    /// </summary>
    public class GameSettings
    {
        //--------------------------------------------------------------------------------
        // These fields contain all of the game settings
        //--------------------------------------------------------------------------------
        public string MediaPath = @"content\";
        public string WindowTitle = "MaxTheFrog";
        /// <summary>
        /// The pull on a falling fly is GravityStrength / distance^1.7, at most 100 a step, and
        /// builds up while the fly falls.
        /// </summary>
        public float GravityStrength = 100000f;
        public float FrictionFactor = 0.1f;
        public float MaxSpeed = 200f;
        public float ShipRecoveryTime = 3f;
        /// <summary>
        /// Indexed by LightingType: the in-game lights, then the menu lights.
        /// </summary>
        public ShipLighting[] ShipLights = new ShipLighting[] {
            new ShipLighting(new Vector4(0.3f, 0.3f, 0.3f, 1), new Vector4(0.5f, 0.5f, -1, 0), new Vector4(0.8f, 0.8f, 0.7f, 1), new Vector4(0, 0, 300, 1), new Vector4(0.4f, 0.4f, 0.4f, 1), 0.5f),
            new ShipLighting(new Vector4(0.5f, 0.5f, 0.5f, 1), new Vector4(0, 0, -1, 0), new Vector4(1, 1, 1, 1), new Vector4(0, 0, 300, 1), new Vector4(0.2f, 0.2f, 0.2f, 1), 0.2f)
        };
        /// <summary>
        /// Equals the number of entries in Levels (41), but it is not derived from Levels.Length,
        /// so it does not follow edits to the table.
        /// </summary>
        public int levelCount = 41;
		/// <summary>
		/// Each entry passes its values in LevelData field order, with Pattern 0-4, ChainCount 4-8
		/// and WinRatio 0.80 throughout; FlyGenerationTimeDelay goes from 3.00 in the first entry
		/// to 0.70 in the last, MaxNumberOfFlies from 20 to 80, and AngleIncrement is positive or
		/// negative with a magnitude from 0.10 to 0.50.
		/// </summary>
		public LevelData[] Levels = new LevelData[] {
			new LevelData(0, 4, 3, 3.00f, 20, 0.80f, 0.1f, 00f, 0, 0, 0f, 0),
			new LevelData(0, 5, 2, 2.00f, 40, 0.80f, -0.22f, 00f, 0, 0, 0f, 0),

			new LevelData(1, 6, 2, 2.00f, 40, 0.80f, -0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(2, 6, 2, 2.00f, 40, 0.80f, 0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(0, 6, 2, 2.00f, 40, 0.80f, 0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(1, 6, 3, 1.50f, 40, 0.80f, -0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(2, 6, 3, 1.50f, 40, 0.80f, -0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(3, 6, 2, 2.00f, 40, 0.80f, 0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(0, 6, 3, 1.50f, 40, 0.80f, -0.30f, 7.00f, 5, 0, 0f, 0),
			new LevelData(4, 6, 2, 2.00f, 40, 0.80f, 0.30f, 00f, 0, 0, 0f, 0),
			new LevelData(1, 6, 3, 1.50f, 40, 0.80f, -0.40f, 5.00f, 2, 0, 0f, 0),
			new LevelData(0, 6, 3, 1.50f, 40, 0.80f, -0.40f, 5.00f, 2, 0, 0f, 0),
			new LevelData(3, 6, 3, 1.50f, 40, 0.80f, 0.30f, 7.00f, 5, 0, 0f, 0),
			new LevelData(2, 6, 3, 1.50f, 40, 0.80f, 0.40f, 5.00f, 2, 0, 0f, 0),
			new LevelData(0, 7, 3, 1.50f, 50, 0.80f, 0.40f, 5.00f, 2, 3, 5.00f, 1),
			new LevelData(3, 6, 3, 1.50f, 40, 0.80f, -0.40f, 5.00f, 2, 0, 0f, 0),
			new LevelData(1, 7, 3, 1.50f, 50, 0.80f, -0.40f, 5.00f, 2, 3, 5.00f, 1),
			new LevelData(2, 7, 3, 1.50f, 50, 0.80f, 0.40f, 5.00f, 2, 3, 5.00f, 1),
			new LevelData(0, 7, 4, 1.50f, 50, 0.80f, -0.40f, 5.00f, 2, 3, 7.00f, 1),
			new LevelData(3, 7, 3, 1.50f, 50, 0.80f, -0.40f, 5.00f, 2, 3, 5.00f, 1),
			new LevelData(4, 6, 3, 1.50f, 40, 0.80f, 0.30f, 7.00f, 5, 0, 0f, 0),
			new LevelData(2, 7, 4, 1.50f, 50, 0.80f, 0.40f, 5.00f, 2, 3, 7.00f, 1),
			new LevelData(1, 7, 4, 1.50f, 50, 0.80f, -0.40f, 5.00f, 2, 3, 7.00f, 1),
			new LevelData(0, 7, 2, 1.00f, 60, 0.80f, 0.40f, 5.00f, 5, 3, 7.00f, 1),
			new LevelData(3, 7, 4, 1.50f, 50, 0.80f, -0.40f, 5.00f, 2, 3, 7.00f, 1),
			new LevelData(4, 6, 3, 1.50f, 40, 0.80f, -0.40f, 5.00f, 2, 0, 0f, 0),
			new LevelData(2, 7, 2, 1.00f, 60, 0.80f, 0.40f, 5.00f, 5, 3, 7.00f, 1),
			new LevelData(1, 7, 2, 1.00f, 60, 0.80f, -0.40f, 5.00f, 5, 3, 7.00f, 1),
			new LevelData(4, 7, 3, 1.50f, 50, 0.80f, 0.40f, 5.00f, 2, 3, 5.00f, 1),
			new LevelData(2, 8, 3, 1.00f, 60, 0.80f, -0.45f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(0, 8, 3, 1.00f, 60, 0.80f, 0.45f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(3, 7, 2, 1.00f, 60, 0.80f, 0.40f, 5.00f, 5, 3, 7.00f, 1),
			new LevelData(1, 8, 3, 1.00f, 60, 0.80f, -0.45f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(2, 8, 3, .70f, 80, 0.80f, -0.45f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(4, 7, 4, 1.50f, 50, 0.80f, 0.40f, 5.00f, 2, 3, 7.00f, 1),
			new LevelData(3, 8, 3, 1.00f, 60, 0.80f, -0.45f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(1, 8, 3, .70f, 80, 0.80f, -0.50f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(4, 7, 2, 1.00f, 60, 0.80f, 0.40f, 5.00f, 5, 3, 7.00f, 1),
			new LevelData(3, 8, 3, .70f, 80, 0.80f, 0.50f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(4, 8, 3, 1.00f, 60, 0.80f, -0.45f, 5.00f, 5, 3, 7.00f, 2),
			new LevelData(4, 8, 3, .70f, 80, 0.80f, -0.50f, 5.00f, 5, 3, 7.00f, 2)

			};

        /// <summary>
        /// The left thumbstick and the Left/Right/Down/Up entries share the same keys (Xmin with
        /// Left on A, Xmax with Right on D, Ymin with Down on S, Ymax with Up on W), so one key
        /// press matches two bindings.
        /// </summary>
        public Keys Player1Start = Keys.LeftControl;
        public Keys Player1Back = Keys.LeftShift;
        public Keys Player1A = Keys.V;
        public Keys Player1B = Keys.G;
        public Keys Player1X = Keys.F;
        public Keys Player1Y = Keys.T;
        public Keys Player1ThumbstickLeftXmin = Keys.A;
        public Keys Player1ThumbstickLeftXmax = Keys.D;
        public Keys Player1ThumbstickLeftYmin = Keys.S;
        public Keys Player1ThumbstickLeftYmax = Keys.W;
        public Keys Player1ThumbstickRightXmin = Keys.J;
        public Keys Player1ThumbstickRightXmax = Keys.L;
        public Keys Player1ThumbstickRightYmin = Keys.K;
        public Keys Player1ThumbstickRightYmax = Keys.I;
        public Keys Player1Left = Keys.A;
        public Keys Player1Right = Keys.D;
        public Keys Player1Down = Keys.S;
        public Keys Player1Up = Keys.W;
        public Keys Player1LeftTrigger = Keys.Q;
        public Keys Player1RightTrigger = Keys.E;
        public Keys Player1LeftButton = Keys.Y;
        public Keys Player1RightButton = Keys.X;
        /// <summary>
        /// Player 2 uses the navigation keys, arrows and number pad; the arrow keys are bound both
        /// to the left thumbstick and to Left/Right/Down/Up, just as W, A, S and D are for player
        /// 1.
        /// </summary>
        public Keys Player2Start = Keys.RightControl;
        public Keys Player2Back = Keys.RightShift;
        public Keys Player2A = Keys.Home;
        public Keys Player2B = Keys.End;
        public Keys Player2X = Keys.PageUp;
        public Keys Player2Y = Keys.PageDown;
        public Keys Player2ThumbstickLeftXmin = Keys.Left;
        public Keys Player2ThumbstickLeftXmax = Keys.Right;
        public Keys Player2ThumbstickLeftYmin = Keys.Down;
        public Keys Player2ThumbstickLeftYmax = Keys.Up;
        public Keys Player2ThumbstickRightXmin = Keys.NumPad4;
        public Keys Player2ThumbstickRightXmax = Keys.NumPad6;
        public Keys Player2ThumbstickRightYmin = Keys.NumPad5;
        public Keys Player2ThumbstickRightYmax = Keys.NumPad8;
        public Keys Player2Left = Keys.Left;
        public Keys Player2Right = Keys.Right;
        public Keys Player2Down = Keys.Down;
        public Keys Player2Up = Keys.Up;
        public Keys Player2LeftTrigger = Keys.Insert;
        public Keys Player2RightTrigger = Keys.Delete;
        public Keys Player2LeftButton = Keys.N;
        public Keys Player2RightButton = Keys.M;

        //--------------------------------------------------------------------------------
        // Save and Load methods
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Saves the settings to an xml file.
        /// </summary>
        public void Save(string filename)
        {
            // File.Create creates the file or truncates an existing one, so the previous contents
            // are replaced.
            System.IO.Stream stream = System.IO.File.Create(filename);
            XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
            // Writes every public field, including the Levels and ShipLights arrays and every key
            // binding, as child elements of a GameSettings root element.
            serializer.Serialize(stream, this);
            stream.Close();
        }
        /// <summary>
        /// Loads the settings from an xml file.
        /// </summary>
        public static GameSettings Load(string filename)
        {
            // OpenRead throws if the file does not exist, and the using block closes the stream
            // even when Deserialize throws on malformed XML.
            using (System.IO.Stream stream = System.IO.File.OpenRead(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
                return (GameSettings)serializer.Deserialize(stream);
            }
        }
        /// <summary>
        /// The lights a shader is given: an ambient colour, one directional light and one point
        /// light.
        /// </summary>
        public struct ShipLighting
        {
            public Vector4 Ambient;
            /// <summary>
            /// In both defaults W is 0 here, marking a direction, and 1 in PointPosition, marking a
            /// position.
            /// </summary>
            public Vector4 DirectionalDirection;
            public Vector4 DirectionalColor;
            public Vector4 PointPosition;
            public Vector4 PointColor;
            public float PointFactor;

            public ShipLighting(Vector4 ambient, Vector4 directionalDirection, Vector4 directionalColor, Vector4 pointPosition, Vector4 pointColor, float pointFactor)
            {
                Ambient = ambient;
                DirectionalDirection = directionalDirection;
                DirectionalColor = directionalColor;
                PointPosition = pointPosition;
                PointColor = pointColor;
                PointFactor = pointFactor;
            }
        }
        /// <summary>
        /// Twelve level parameters, each a public field so XmlSerializer can store it; the
        /// constructor takes them in the same order as the fields.
        /// </summary>
        public struct LevelData{
            public int Pattern;
            public int ChainCount;          //int number of chains
            public int StartFlyCountPerChain;         //int StartFlyCountPerChain
            public float FlyGenerationTimeDelay;   //float FlyGenerationTimeDelay
            public int MaxNumberOfFlies;     //int MaxNumberOfFlies
            public float WinRatio;          //float between 0 and 1 - WinRatio
            public float AngleIncrement;        //float AngleIncrement
            /// <summary>
            /// In the defaults, KeepDirectionIntervall and DirectionChangeIntervall are either both
            /// zero or both nonzero.
            /// </summary>
            public float KeepDirectionIntervall;   //float KeepDirectionIntervall
            public int DirectionChangeIntervall;   //int DirectionChangeIntervall
            /// <summary>
            /// Every default entry with a RespawnChainFlyCount of 0 also has a zero
            /// RespawnChainTimeDelay and a zero RespawnChainsInARow, while entries with 3 have a
            /// delay of 5 or 7 and 1 or 2 chains in a row.
            /// </summary>
            public int RespawnChainFlyCount; //int RespawnChainFlyCount
            public float RespawnChainTimeDelay; //float RespawnChainTimeDelay
            public int RespawnChainsInARow; //int RespawnChainsInARow
            public LevelData(
                int pattern, 
                int chainCount,
                int startFlyCountPerChain,
                float flyGenerationTimeDelay,
                int maxNumberOfFlies,
                float winRatio,
                float angleIncrement,
                float keepDirectionIntervall,
                int directionChangeIntervall,
                int respawnChainFlyCount,
                float respawnChainTimeDelay,
                int respawnChainsInARow)
            {
                // Assigns each argument to the field of the same name, so the positional values in
                // Levels map one to one onto the fields.
                this.Pattern = pattern;
                this.ChainCount = chainCount;
                this.StartFlyCountPerChain = startFlyCountPerChain;
                this.FlyGenerationTimeDelay = flyGenerationTimeDelay;
                this.MaxNumberOfFlies = maxNumberOfFlies;
                this.WinRatio = winRatio;
                this.AngleIncrement = angleIncrement;
                this.KeepDirectionIntervall = keepDirectionIntervall;
                this.DirectionChangeIntervall = directionChangeIntervall;
                this.RespawnChainFlyCount = respawnChainFlyCount;
                this.RespawnChainTimeDelay = respawnChainTimeDelay;
                this.RespawnChainsInARow = respawnChainsInARow;

            }
             
             

        }

    }
}
