/*
 * Maps the XML of an application deployment manifest onto plain classes for
 * System.Xml.Serialization.XmlSerializer, so a manifest can be read into objects and written back.
 * Property nesting mirrors element nesting: Deployment holds Subscription, then Update, then
 * Expiration; Dependency wraps DependentAssembly; RelData wraps License, then Grant, then
 * ManifestInformation and AuthenticodePublisher. The classes hold only public get/set properties,
 * so the serializer builds them with their implicit parameterless constructors and fills them from
 * the document. An element or attribute that is missing leaves its property null. Every attribute
 * value stays a string, so sizes, ages and versions have to be parsed by the caller.
 */
namespace Xml2CSharp
{
	/// <summary>
	/// XmlRoot takes effect only when this class is the root of a serialized document; when it sits
	/// inside another class, the XmlElement on the containing property sets its name and namespace.
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="description", Namespace="urn:schemas-microsoft-com:asm.v1")]
	public class Description {
		/// <summary>
		/// These attributes are qualified with the asm.v2 namespace while the element itself is in
		/// asm.v1, and the serializer matches on both local name and namespace, so an unqualified
		/// publisher attribute would leave this property null.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName="publisher", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public string Publisher { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="product", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public string Product { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="supportUrl", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public string SupportUrl { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="xmlns")]
		public string Xmlns { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="expiration", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class Expiration {
		/// <summary>
		/// MaximumAge is only meaningful together with Unit, and both come through as raw text, so
		/// a caller must parse the number and read it in the given unit.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName="maximumAge")]
		public string MaximumAge { get; set; }
		/// <summary>
		/// Attributes declared with no Namespace bind only to unprefixed attributes, whatever
		/// namespace the owning element uses.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName="unit")]
		public string Unit { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="update", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class Update {
		[System.Xml.Serialization.XmlElement(ElementName="expiration", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public Expiration Expiration { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="subscription", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class Subscription {
		[System.Xml.Serialization.XmlElement(ElementName="update", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public Update Update { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="deploymentProvider", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class DeploymentProvider {
		[System.Xml.Serialization.XmlAttribute(AttributeName="codebase")]
		public string Codebase { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="deployment", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class Deployment {
		[System.Xml.Serialization.XmlElement(ElementName="subscription", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public Subscription Subscription { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="deploymentProvider", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public DeploymentProvider DeploymentProvider { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="install")]
		public string Install { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="framework", Namespace="urn:schemas-microsoft-com:clickonce.v2")]
	public class Framework {
		[System.Xml.Serialization.XmlAttribute(AttributeName="targetVersion")]
		public string TargetVersion { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="profile")]
		public string Profile { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="supportedRuntime")]
		public string SupportedRuntime { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="compatibleFrameworks", Namespace="urn:schemas-microsoft-com:clickonce.v2")]
	public class CompatibleFrameworks {
		/// <summary>
		/// Because XmlElement is applied to a list, repeated framework elements appear directly
		/// under compatibleFrameworks with no wrapper element, and they are added in document
		/// order.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName="framework", Namespace="urn:schemas-microsoft-com:clickonce.v2")]
		public System.Collections.Generic.List<Framework> Framework { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="xmlns")]
		public string Xmlns { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="dependentAssembly", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class DependentAssembly {
		[System.Xml.Serialization.XmlElement(ElementName="assemblyIdentity", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public AssemblyIdentity2 AssemblyIdentity2 { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="hash", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public Hash Hash { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="dependencyType")]
		public string DependencyType { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="codebase")]
		public string Codebase { get; set; }
		/// <summary>
		/// Size is kept as text; it has to be converted before any arithmetic or comparison against
		/// a file length.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName="size")]
		public string Size { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="dependency", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class Dependency {
		[System.Xml.Serialization.XmlElement(ElementName="dependentAssembly", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public DependentAssembly DependentAssembly { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="ManifestInformation", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
	public class ManifestInformation {
		/// <summary>
		/// ManifestInformation and its children use the Authenticode signing namespace rather than
		/// the asm namespaces used by the rest of the manifest.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName="assemblyIdentity", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
		public AssemblyIdentity3 AssemblyIdentity3 { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="Hash")]
		public string Hash { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="Description")]
		public string Description { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="Url")]
		public string Url { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="AuthenticodePublisher", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
	public class AuthenticodePublisher {
		[System.Xml.Serialization.XmlElement(ElementName="X509SubjectName", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
		public string X509SubjectName { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="grant", Namespace="urn:mpeg:mpeg21:2003:01-REL-R-NS")]
	public class Grant {
		[System.Xml.Serialization.XmlElement(ElementName="ManifestInformation", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
		public ManifestInformation ManifestInformation { get; set; }
		/// <summary>
		/// SignedBy is mapped to a string, so only its text content is captured.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName="SignedBy", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
		public string SignedBy { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="AuthenticodePublisher", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
		public AuthenticodePublisher AuthenticodePublisher { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="license", Namespace="urn:mpeg:mpeg21:2003:01-REL-R-NS")]
	public class License {
		[System.Xml.Serialization.XmlElement(ElementName="grant", Namespace="urn:mpeg:mpeg21:2003:01-REL-R-NS")]
		public Grant Grant { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="issuer", Namespace="urn:mpeg:mpeg21:2003:01-REL-R-NS")]
		public Issuer Issuer { get; set; }
		/// <summary>
		/// Under the XML Namespaces rules, attributes in the reserved declaration namespace stand
		/// for the xmlns:r and xmlns:as prefix declarations, so these properties hold the namespace
		/// URIs those prefixes are bound to.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName="r", Namespace="http://www.w3.org/2000/xmlns/")]
		public string R { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="as", Namespace="http://www.w3.org/2000/xmlns/")]
		public string As { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="RelData", Namespace="http://schemas.microsoft.com/windows/rel/2005/reldata")]
	public class RelData {
		[System.Xml.Serialization.XmlElement(ElementName="license", Namespace="urn:mpeg:mpeg21:2003:01-REL-R-NS")]
		public License License { get; set; }
		/// <summary>
		/// Msrel likewise stands for the xmlns:msrel prefix declaration on RelData.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName="msrel", Namespace="http://www.w3.org/2000/xmlns/")]
		public string Msrel { get; set; }
	}

}
