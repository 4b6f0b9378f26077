using System;

using Welteria.LandaTor.Config;

namespace Welteria.LandaTor.FootPedal
{
    class KeyMapper
    {
        /// <summary>
        /// Private constructor: the class only offers the static Map, so it is never instantiated.
        /// </summary>
        private KeyMapper() { }

        /// <summary>
        /// Enumeration of supported navigation operations.
        /// </summary>
        public enum NavigationOperation
        {
            /// <summary>
            /// Do nothing.
            /// </summary>
            None = 0,

            /// <summary>
            /// Plays a clip.
            /// </summary>
            Play = 1,

            /// <summary>
            /// Fast forwards a playing clip.
            /// </summary>
            FastForward = 2,

            /// <summary>
            /// Rewinds a playing clip.
            /// </summary>
            Rewind = 3
        }

        /// <summary>
        /// Maps a <see cref="UsbFootPedal.FootPedalKeys">UsbFootPedal.FootPedalKeys</see> to a
        /// <see cref="NavigationOperation">NavigationOperation</see> based on settings stored in
        /// <see cref="LandaTorConfig">LandaTorConfig</see>
        /// </summary>
        /// <param name="key">Key to map</param>
        /// <returns>Mapped navigation operation</returns>
        public static NavigationOperation Map(UsbFootPedal.FootPedalKeys key)
        {
            // Stays None when the key has no case below or its setting is null or empty.
            NavigationOperation op = NavigationOperation.None;

            try
            {
                // FootPedalKeys is a flags enum; a combination such as Fwd | Play (3) matches no
                // case and maps to None.
                switch (key)
                {
                    case UsbFootPedal.FootPedalKeys.None:
                        // The setting holds an enum member name, parsed case-sensitively; a
                        // numeric string such as "2" also parses, giving FastForward.
                        if (!string.IsNullOrEmpty(LandaTorConfig.Current.FootPedalKey_None))
                            op = (NavigationOperation)Enum.Parse(typeof(NavigationOperation), LandaTorConfig.Current.FootPedalKey_None);
                        break;
                    case UsbFootPedal.FootPedalKeys.Play:
                        if (!string.IsNullOrEmpty(LandaTorConfig.Current.FootPedalKey_Play))
                            op = (NavigationOperation)Enum.Parse(typeof(NavigationOperation), LandaTorConfig.Current.FootPedalKey_Play);
                        break;
                    case UsbFootPedal.FootPedalKeys.Fwd:
                        if (!string.IsNullOrEmpty(LandaTorConfig.Current.FootPedalKey_Fwd))
                            op = (NavigationOperation)Enum.Parse(typeof(NavigationOperation), LandaTorConfig.Current.FootPedalKey_Fwd);
                        break;
                    case UsbFootPedal.FootPedalKeys.Rwd:
                        if (!string.IsNullOrEmpty(LandaTorConfig.Current.FootPedalKey_Rwd))
                            op = (NavigationOperation)Enum.Parse(typeof(NavigationOperation), LandaTorConfig.Current.FootPedalKey_Rwd);
                        break;
                }

                return op;
            }
            catch (Exception)
            {
                // An unknown name or any failure reading the configuration yields None instead of
                // an exception.
                return NavigationOperation.None;
            }
        }
    }
}
