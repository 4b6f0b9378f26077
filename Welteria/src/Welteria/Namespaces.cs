// Namespaces that files name in using directives but that hold no type in this program. Each is
// declared empty here so that those directives compile; add lines as needed.
namespace Welteria.Core { }
namespace Welteria.BaseServerSvc { }
namespace Welteria.Video { }
namespace Welteria.Video.IPP { }
namespace Welteria.VideoProcessing { }
namespace Welteria.VideoProcessing.AudioProcessing { }
namespace Welteria.RecordingFileStructure { }
namespace Welteria.RecordingFileStructure.Support { }
namespace Welteria.LandaTor.Vision { }
namespace Welteria.Logging { }
namespace Welteria.Privilege { }
namespace Welteria.Export.Test { }
namespace Welteria.LibraryCmd { }
namespace Welteria.LandaTor.Plugins { }
namespace Welteria.LandaTor.XML { }
namespace Welteria.LandaTor.MVC.View { }
namespace SMARTDOT.MDbase { }
