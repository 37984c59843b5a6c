// Stand-in for the Google Play services binding of the Play Games plugin: the Status type that src/'s Result interface names.
namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}
}
