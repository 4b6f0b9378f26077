using LandaTorDecoders;

namespace Welteria.CCTVModel
{
    public enum Result
    {
        Success,
        FailedToLoadDLL,
    }

    /// <summary>
    /// The managed side of the decoder engine (LandaTorDecoders.dll): starts and stops it. Start
    /// it before building a DecoderCollection.
    /// </summary>
    public sealed class LandaTorDecodersInterface
    {
        private static readonly LandaTorDecodersInterface instance = new LandaTorDecodersInterface();

        private LandaTorDecodersInterface()
        {
        }

        public static LandaTorDecodersInterface Instance
        {
            get { return instance; }
        }

        public Result InitLandaTorDecoders(Structs.SvInitParams initParams)
        {
            DecoderEngine.Initialise(initParams.LoadPlugins, initParams.LoggingCallback);
            return Result.Success;
        }

        public void CloseLandaTorDecoders()
        {
            DecoderEngine.Shutdown();
        }
    }
}

namespace Welteria.CCTVModel.Structs
{
    /// <summary>
    /// What the engine is started with: the application's key and names, the licence library and
    /// the licence values it is checked with, whether plug-ins load (false in safe mode) and where
    /// the engine logs. The stand-in engine checks no licence, so it keeps only the last two.
    /// </summary>
    public class SvInitParams
    {
        public SvInitParams(string applicationKey, string companyName, string applicationName, string licenceLibrary,
            int licenceValue1, int licenceValue2, int licenceValue3, int licenceValue4, int licenceValue5,
            bool loadPlugins, Logger.LoggingCallback loggingCallback)
        {
            LoadPlugins = loadPlugins;
            LoggingCallback = loggingCallback;
        }

        public bool LoadPlugins { get; private set; }
        public Logger.LoggingCallback LoggingCallback { get; private set; }
    }
}
