using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

/// <summary>
/// One product the viewer can run as: its name (which also names its configuration section),
/// id (which licences are checked against), features, logos and colours. The licence search
/// chooses Current from Identities; Default is used when no licence matches.
/// </summary>
public class ProductIdentity
{
	[Flags]
	public enum ProductFeatures
	{
		None                     = 0,
		Unlicensed               = 1 << 0,
		Plus                     = 1 << 1,
		Premium                  = 1 << 2,
		LandaTorExpress          = 1 << 3,
		ExportClips              = 1 << 4,
		ExportFullVideo          = 1 << 5,
		Export_QuickTime         = 1 << 6,
		Export_DVD               = 1 << 7,
		Storyboard               = 1 << 8,
		AutoScore                = 1 << 9,
		ComputerMarkingEssays    = 1 << 10,
		ComputerMarkingMimimiser = 1 << 11,
		ComputerMarkingScripts   = 1 << 12,
		EditMarking              = 1 << 13,
		Administrator            = 1 << 14,
		OnlineFixr               = 1 << 15,
		OnlineFixrBase           = 1 << 16,
	}

	/// <summary>
	/// The identity used when no licence matched any of Identities.
	/// </summary>
	public static readonly ProductIdentity Default = new ProductIdentity( "LandaTor", new Guid( "f26ba498-fa40-43bd-bcfa-e0cdeeb4549e" ),
		"", "support@videoviewer.example", "LandaTor is copyright © Welteria", Color.FromArgb( 0, 103, 166 ),
		null, "Resources.LandaTor trans.png", "Resources.Landator trans.png", HostEnvironment.Local,
		ProductFeatures.ExportClips | ProductFeatures.ExportFullVideo );

	public static readonly ProductIdentity LandaTorPlus = new ProductIdentity( "LandaTorPlus", new Guid( "a6a2aacd-20eb-468c-ba47-25aa34dbced9" ),
		"", "support@videoviewer.example", "LandaTor is copyright © Welteria", Color.FromArgb( 0, 103, 166 ),
		null, "Resources.Landator plus trans.png", "Resources.Landator trans.png", HostEnvironment.Local,
		ProductFeatures.Plus | ProductFeatures.Premium | ProductFeatures.ExportClips | ProductFeatures.ExportFullVideo |
		ProductFeatures.Export_QuickTime | ProductFeatures.Export_DVD | ProductFeatures.Storyboard );

	public static readonly ProductIdentity LandaTorExpress = new ProductIdentity( "LandaTorExpress", new Guid( "773b9ea4-c5ac-45fa-8465-9575b5ec143f" ),
		"", "support@videoviewer.example", "LandaTor is copyright © Welteria", Color.FromArgb( 0, 103, 166 ),
		null, "Resources.LandaTor trans.png", "Resources.Landator trans.png", HostEnvironment.Local,
		ProductFeatures.LandaTorExpress );

	/// <summary>
	/// The identities the licence search tries, in order. Branding inserts its own at the top.
	/// </summary>
	public static List<ProductIdentity> Identities = new List<ProductIdentity> { LandaTorPlus, Default, LandaTorExpress };

	/// <summary>
	/// The identity in use; null until the licence search has chosen one.
	/// </summary>
	public static ProductIdentity Current = null;

	/// <summary>
	/// The Nalpeiron module number of a feature: the position of its flag bit.
	/// </summary>
	public static long FeatureToModule( ProductFeatures feature )
	{
		long module = 0;
		for ( int value = (int)feature; value > 1; value >>= 1 )
			module++;
		return module;
	}

	string name;
	Guid id;
	string licensedSupportText;
	Color backgroundColour;
	string customLogoBitmapName;
	string welteriaLogoBitmapName;
	string unlicensedLogoBitmapName;
	HostEnvironment hostEnvironment;
	ProductFeatures features;

	public ProductIdentity( string name, Guid id, string licensedSupportText, string supportEmail, string copyrightText,
		Color backgroundColour, string customLogoBitmapName, string welteriaLogoBitmapName, string unlicensedLogoBitmapName,
		HostEnvironment hostEnvironment, ProductFeatures features )
	{
		this.name                     = name;
		this.id                       = id;
		this.licensedSupportText      = licensedSupportText;
		this.backgroundColour         = backgroundColour;
		this.customLogoBitmapName     = customLogoBitmapName;
		this.welteriaLogoBitmapName   = welteriaLogoBitmapName;
		this.unlicensedLogoBitmapName = unlicensedLogoBitmapName;
		this.hostEnvironment          = hostEnvironment;
		this.features                 = features;
	}

	public string Name
	{
		get { return name; }
	}

	public Guid Id
	{
		get { return id; }
	}

	/// <summary>
	/// The program's assembly version.
	/// </summary>
	public string Version
	{
		get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
	}

	/// <summary>
	/// The version as shown to the user: major and minor number.
	/// </summary>
	public string PresentableVersion
	{
		get { return Assembly.GetExecutingAssembly().GetName().Version.ToString( 2 ); }
	}

	public ProductFeatures Features
	{
		get { return features; }
		set { features = value; }
	}

	/// <summary>
	/// True if any flag of feature is among Features.
	/// </summary>
	public bool HasFeature( ProductFeatures feature )
	{
		return ( features & feature ) != 0;
	}

	public HostEnvironment HostEnvironment
	{
		get { return hostEnvironment; }
	}

	public void OverrideHostEnvironment( HostEnvironment hostEnvironment )
	{
		this.hostEnvironment = hostEnvironment;
	}

	public string CustomLogoBitmapName
	{
		get { return customLogoBitmapName; }
	}

	public string WelteriaLogoBitmapName
	{
		get { return welteriaLogoBitmapName; }
	}

	public string UnlicensedLogoBitmapName
	{
		get { return unlicensedLogoBitmapName; }
	}

	public Color BackgroundColour
	{
		get { return backgroundColour; }
	}

	public string LicensedSupportText
	{
		get { return licensedSupportText; }
	}
}
