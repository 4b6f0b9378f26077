/*
 * Pairs a display name with a GUID and offers three shared instances; License and LicenseManager
 * store or compare these Ids as Guid.ToString strings when deciding what a license covers.
 */
using System;


namespace EvmeMex
{
	public class Component
	{
		private System.Guid id;
		private string name;

		public Component(string name, System.Guid id)
		{
			this.id = id;
			this.name = name;
		}


		public System.Guid Id
		{
			get {return(id);}
		}


		public string Name
		{
			get{return(name);}
		}

		public static Component ExportDVD = new Component("DVD Export", new Guid("42B2B06B-944A-4164-87BB-57A4BACD7A30") );
		public static Component ExportMOV = new Component("QuickTime Export",  new Guid("D643FD8F-8E0A-466a-8528-605448D122F1") );
		public static Component Storyboard = new Component("Storyboard",  new Guid("1849F643-AB29-4BAB-9F7B-23AC68A0DE88") );


	}
}
