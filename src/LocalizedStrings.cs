/*
 * Holds the resource lookup for this assembly: the ResourceManager for the MeltaNex.Resources base
 * name is created on first request and reused, and a culture override is stored statically.
 */
using System.Globalization;
using System.Resources;

internal class LocalizedStrings
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal LocalizedStrings()
	{
	}

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceMan, null))
		{
			resourceMan = new ResourceManager("MeltaNex.Resources", typeof(LocalizedStrings).Assembly);
		}
		return resourceMan;
	}

	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	internal static void SetCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}
}
