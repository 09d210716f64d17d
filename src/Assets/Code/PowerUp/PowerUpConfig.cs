/*
 * Asks a possibly null PowerUpConfig for a charge config and returns null instead of failing.
 */
using UnityEngine;

namespace PuzzleCore
{
    public static class PowerUpConfigExtensioons
    {
        public static PowerUpConfig.ChargeConfig TryGetChargeConfig(this PowerUpConfig powerUpConfig, string type)
        {
            return powerUpConfig != null ? powerUpConfig.GetChargeConfig(type) : null;
        }
    }
}
