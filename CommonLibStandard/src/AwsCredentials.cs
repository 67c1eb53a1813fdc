/*
 * Holds an access key and secret pair, set together at construction.
 */
namespace CommonLibStandard
{
	public class AwsCredentials
	{
		public string AccessKey { get; set; }
		public string Secret { get; set; }

		public AwsCredentials(string accessKey, string secret)
		{
			AccessKey = accessKey;
			Secret = secret;
		}
	}
}
