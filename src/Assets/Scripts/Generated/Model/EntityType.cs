/*
 * Names entity kinds as string constants, with a nested Definitions class of short codes. The
 * outer constants are type names compared against an entity's type, as the pre-game boosters do
 * with Gem. The Definitions constants are codes assigned to an entity's definition, as
 * RainbowPreGameBooster does with Rainbow. Each outer constant holds a value equal to its own
 * name.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using Alsanor.Signals;

  public class EntityType
  {
    /// <summary>
    /// Because these are const, their values are copied into each call site at compile time, so
    /// changing one means recompiling the code that uses it. Comparisons such as type ==
    /// EntityType.Gem are ordinal and case-sensitive.
    /// </summary>
    public const string PreGameBoosterInvalidPosition = "PreGameBoosterInvalidPosition";

    public const string ReshuffleControl = "ReshuffleControl";

    public const string FluidSpawnerReceiver = "FluidSpawnerReceiver";

    public const string Box = "Box";

    public const string Chain = "Chain";

    public const string ColorBox = "ColorBox";

    public const string DirtWithItem = "DirtWithItem";

    public const string GoldBox = "GoldBox";

    public const string Ice = "Ice";

    public const string TransparentBox = "TransparentBox";

    public const string BackgroundField = "BackgroundField";

    public const string Portal = "Portal";

    public const string PortalDisappearingItem = "PortalDisappearingItem";

    public const string SpreadingField = "SpreadingField";

    public const string SpreadingFieldTarget = "SpreadingFieldTarget";
    [Inject]
    BoardView boardView;

    public const string Tunnel = "Tunnel";

    public const string EmptyField = "EmptyField";

    public const string Gem = "Gem";

    public const string Shooter = "Shooter";

    public const string ShooterTarget = "ShooterTarget";

    public const string DirectionShooterRight = "DirectionShooterRight";

    public const string DirectionShooterUp = "DirectionShooterUp";

    public const string DirectionShooterLeft = "DirectionShooterLeft";

    public const string DirectionShooterDown = "DirectionShooterDown";

    public const string Spawner = "Spawner";

    public const string ClimbingGem = "ClimbingGem";

    public const string ClimbingGemSpawner = "ClimbingGemSpawner";

    public const string ClimbingGemTarget = "ClimbingGemTarget";

    public const string Flame = "Flame";

    public const string HeatField = "HeatField";

    public const string DropItem = "DropItem";

    public const string DropItemTarget = "DropItemTarget";

    public const string Gold = "Gold";

    public const string Jumper = "Jumper";

    public const string JumperTarget = "JumperTarget";

    public const string JumpingBlocker = "JumpingBlocker";

    public const string DropItemRadiusMovingTarget = "DropItemRadiusMovingTarget";

    public const string DropItemRadiusTarget = "DropItemRadiusTarget";

    public const string Water = "Water";

    public const string WaterOutlet = "WaterOutlet";

    public const string Dirt = "Dirt";

    public const string ExplodingBlocker = "ExplodingBlocker";

    public const string Granite = "Granite";

    public const string GrowingStaticBlocker = "GrowingStaticBlocker";

    public const string MultiTileBlocker = "MultiTileBlocker";

    public const string StaticBlocker = "StaticBlocker";

    public const string StrongStaticBlocker = "StrongStaticBlocker";

    public const string StrongTricklingBlocker = "StrongTricklingBlocker";

    public const string SwappableTricklingBlocker = "SwappableTricklingBlocker";

    public const string GemGrower = "GemGrower";

    public const string BlockerRemover = "BlockerRemover";

    public const string ColorRemoverFragment = "ColorRemoverFragment";

    public const string CrossRemover = "CrossRemover";

    public const string FirstBlockerRemover = "FirstBlockerRemover";

    public const string FrozenTargeter = "FrozenTargeter";

    public const string InstantBlockerRemover = "InstantBlockerRemover";

    public const string JumpingCracker = "JumpingCracker";

    public const string ObjectiveRemover = "ObjectiveRemover";

    public const string RayRemover = "RayRemover";

    public const string StrongBlockerRemover = "StrongBlockerRemover";

    public const string SwappableObjectiveRemover = "SwappableObjectiveRemover";

    public const string Bomb = "Bomb";

    public const string BombGem = "BombGem";

    public const string FreeMoveGem = "FreeMoveGem";

    public const string LineGem = "LineGem";

    public const string Rainbow = "Rainbow";
    [Inject]
    Match match;

    public const string XBombGem = "XBombGem";

    /// <summary>
    /// Placeholder is a static field, not a const, so it is read at run time and can be reassigned.
    /// It also cannot serve where a constant expression is required, such as a switch case label.
    /// </summary>
    public static string Placeholder = "Placeholder";

    public const string ColorRemover = "ColorRemover";

    public const string ColorReplacer = "ColorReplacer";

    /// <summary>
    /// Codes are case-sensitive, so "b" for Box and "B" for ColorBox differ. Several members share
    /// one code: Box, BackgroundField, Bomb and BombGem all hold "b"; Dirt and DirtWithItem hold
    /// "d"; Chain, ColorRemover and ColorReplacer hold "c". A code by itself therefore does not
    /// single out one member.
    /// </summary>
    public class Definitions
    {
      /// <summary>
      /// Not every code is one character: PreGameBoosterInvalidPosition, ReshuffleControl and
      /// GemGrower use two or three.
      /// </summary>
      public const string PreGameBoosterInvalidPosition = "PGB";

      public const string ReshuffleControl = "rc";

      public const string FluidSpawnerReceiver = "r";

      public const string Box = "b";

      public const string Chain = "c";

      public const string ColorBox = "B";

      public const string DirtWithItem = "d";

      public const string GoldBox = "g";

      public const string Ice = "i";

      public const string TransparentBox = "p";

      public const string BackgroundField = "b";

      /// <summary>
      /// The names here do not match the outer list one to one. HiddenShape, RandomHiddenShape,
      /// HeatFieldReset and Wildcard have no outer type name, while outer names such as
      /// PortalDisappearingItem, LineGem and the various removers have no code.
      /// </summary>
      public const string HiddenShape = "H";

      public const string RandomHiddenShape = "R";

      public const string Portal = "P";

      public const string SpreadingField = "F";

      public const string Tunnel = "N";

      public const string EmptyField = "x";

      public const string Gem = "o";

      public const string Shooter = "l";

      public const string ShooterTarget = "M";

      public const string DirectionShooterRight = "R";

      public const string DirectionShooterUp = "U";

      public const string DirectionShooterLeft = "L";

      public const string DirectionShooterDown = "u";

      public const string Spawner = "s";

      public const string ClimbingGem = "C";

      public const string ClimbingGemSpawner = "&";

      /// <summary>
      /// This code and StrongTricklingBlocker's use non-ASCII characters, so any text holding them
      /// must be read with an encoding that keeps them.
      /// </summary>
      public const string ClimbingGemTarget = "£";

      public const string Flame = "F";

      public const string HeatField = "h";

      public const string HeatFieldReset = "r";

      public const string DropItem = "D";

      public const string DropItemTarget = "^";

      public const string Gold = "g";

      public const string Jumper = "j";

      public const string JumperTarget = "t";

      public const string JumpingBlocker = "J";

      public const string DropItemRadiusTarget = "~";

      public const string DropItemRadiusMovingTarget = "@";

      public const string Water = "w";

      public const string WaterOutlet = "W";

      public const string Dirt = "d";

      public const string ExplodingBlocker = "e";

      public const string Granite = "G";

      public const string GrowingStaticBlocker = ">";

      public const string MultiTileBlocker = "m";

      public const string StaticBlocker = "s";

      public const string StrongStaticBlocker = "S";

      public const string StrongTricklingBlocker = "ß";

      public const string SwappableTricklingBlocker = "T";

      public const string GemGrower = "Gg";

      public const string SwappableObjectiveRemover = "#";

      public const string Bomb = "b";

      public const string BombGem = "b";

      public const string FreeMoveGem = "f";

      /// <summary>
      /// LineGem has a separate code for each direction, and these equal the "H" and "V" strings
      /// LineAndBombPreGameBooster picks as the line direction. "H" is also HiddenShape's code.
      /// </summary>
      public const string HorizontalLineGem = "H";

      public const string VerticalLineGem = "V";

      /// <summary>
      /// RainbowPreGameBooster assigns this code to a new rainbow's definition. The same "r" is
      /// held by FluidSpawnerReceiver and HeatFieldReset.
      /// </summary>
      public const string Rainbow = "r";

      public const string XBombGem = "X";

      public const string ColorRemover = "c";

      public const string ColorReplacer = "c";

      public const string Wildcard = "*";
    }
  }
}
