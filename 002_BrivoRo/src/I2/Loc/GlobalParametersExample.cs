using UnityEngine;

namespace I2.Loc
{
    public class GlobalParametersExample : RegisterGlobalParameters
    {
        public override string GetParameterValue(string ParamName)
        {
            // Names are matched exactly, including case and spaces.
            if (ParamName == "WINNER")
                return "Alex"; // Change this string to the Player Name or something

            if (ParamName == "NUM PLAYERS")
                return 5.ToString(); // Change this string to the number of player, or something similar
            // Any other parameter name yields null.
            return null;
        }
    }
}
