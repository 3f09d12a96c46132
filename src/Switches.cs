/*
 * Build-wide constants: a probe count and three boolean build switches.
 */
namespace LogStormStudio
{
  class Switches
  {
    public const uint NrOfProbes = 20;
    public const bool EnableI2cDebug = true;
    public const bool EnableSpiDebug = true;
    public const bool BetaBuild = false;
  }
}
