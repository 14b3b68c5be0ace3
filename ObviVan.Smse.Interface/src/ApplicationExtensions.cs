using System;
using System.Linq;
using ObviVan.Smse.Interface.Attribute;

namespace ObviVan.Smse.Interface
{
	/// <summary>
	/// Reads the ApplicationInfoAttribute of an application, and finds an application by name.
	/// </summary>
	public static class ApplicationExtensions
	{
		public static ApplicationInfoAttribute GetApplicationInfo( this ESoftwareApplicaiton application )
		{
			return typeof( ESoftwareApplicaiton ).GetField( application.ToString() )?
				.GetCustomAttributes( typeof( ApplicationInfoAttribute ), false )
				.OfType<ApplicationInfoAttribute>().FirstOrDefault();
		}

		public static string GetProcessName( this ESoftwareApplicaiton application )
		{
			return application.GetApplicationInfo()?.ProcessName;
		}

		public static string GetRegistryClassesRootName( this ESoftwareApplicaiton application )
		{
			return application.GetApplicationInfo()?.RegistryClassesRootName;
		}

		public static string GetNetOfficeNs( this ESoftwareApplicaiton application )
		{
			return application.GetApplicationInfo()?.NetOfficeNs;
		}

		/// <summary>
		/// The member of that name, case ignored; NONE when no member has it.
		/// </summary>
		public static ESoftwareApplicaiton ParseApplication( this string name )
		{
			return Enum.GetNames( typeof( ESoftwareApplicaiton ) ).Contains( name?.Trim(), StringComparer.OrdinalIgnoreCase )
				? (ESoftwareApplicaiton) Enum.Parse( typeof( ESoftwareApplicaiton ), name.Trim(), true )
				: ESoftwareApplicaiton.NONE;
		}
	}
}
