/*
 * Binds the plugin's four Shrine of Order settings in a BepInEx config file and turns them into
 * plain fields that the plugin reads. InitConfig must run before InitValues, because InitValues
 * reads the static wrappers that InitConfig assigns. The numeric settings are stored as strings
 * and parsed afterward, so a malformed entry falls back to a fixed default instead of failing.
 */
using BepInEx.Configuration;
using System;
using System.Globalization;

namespace RestackShrineBehaviour
{
    public class Config
    {
        /// <summary>
        /// These are copies of the parsed settings, and they hold their zero defaults until
        /// InitValues runs.
        /// </summary>
        public bool changeRestackBehaviour;
        public int maxPurchaseCount;
        public float costMultiplierPerPurchase;
        public float refreshDuration;
        static ConfigWrapper<bool> ChangeRestackBehaviour { get; set; }
        /// <summary>
        /// These numeric settings are kept as strings rather than numbers, and InitValues parses
        /// them with StringToFloat.
        /// </summary>
        static ConfigWrapper<string> MaxPurchaseCount { get; set; }
        static ConfigWrapper<string> CostMultiplierPerPurchase { get; set; }
        static ConfigWrapper<string> RefreshDuration { get; set; }

        public void InitConfig(ConfigFile config) //Creates the config.
        {
            ChangeRestackBehaviour = config.Wrap(
                "Shrine of Order",
                "----Change restack behaviour",
                "If true, you will receive random items of each tier equals to the number of items you had in each tear .\n" +
                "If, false, you will receive one random item of each tier equals to the number of items you had in each tear(GameDefault).\n",
                true);

            MaxPurchaseCount = config.Wrap(
                "Shrine of Order",
                "----Max purchase count",
                "Defines the maximum amount of times you can reroll your inventory on each Shrine of Order" +
				"                  GameDefault:1\n",
                "10");

            CostMultiplierPerPurchase = config.Wrap(
                "Shrine of Order",
                "----Cost multiplier per purchase",
                "Multiplies the purchase cost of a Shrine of Order with the given value each time you use this shrine." +
                "      GameDefault:2\n" +
                "If the end result of the calculation is a decimal number the result gets rounded upwards\n",
                "1.3");

            RefreshDuration = config.Wrap( 
                "Shrine of Order",
                "----Refresh duration after each purchase",
                "Defines the time you have to wait until you can purchase the next restack on this Shrine of Order." +
                "         GameDefault:2\n",
                "1.5");
        }

        public void InitValues() //Puts values to the later used variables.
        {
            changeRestackBehaviour = ChangeRestackBehaviour.Value;
            // A fractional count is rounded up, so "2.1" gives 3, and an unparsable entry gives 1.
            maxPurchaseCount = (int)Math.Ceiling(StringToFloat(MaxPurchaseCount.Value, 1f));
            costMultiplierPerPurchase = StringToFloat(CostMultiplierPerPurchase.Value, 2f);
            refreshDuration = StringToFloat(RefreshDuration.Value, 2f);
        }
        /// <summary>
        /// Parses with the invariant culture, so a dot is always the decimal separator, and returns
        /// the absolute value, so "-3" gives 3. Any exception from parsing, including on null,
        /// returns defaultValue.
        /// </summary>
        public float StringToFloat(string toFloat, float defaultValue)
        {
            try
            {
                return System.Math.Abs(float.Parse(toFloat, CultureInfo.InvariantCulture));
            }
            catch
            {
                return defaultValue;
            }

        }
    }
}
