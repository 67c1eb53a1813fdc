namespace Xml2CSharp
{
	/// <summary>
	/// The identity of a deployment or application manifest (asm.v1 namespace).
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="assemblyIdentity", Namespace="urn:schemas-microsoft-com:asm.v1")]
	public class AssemblyIdentity {
		[System.Xml.Serialization.XmlAttribute(AttributeName="name")]
		public string Name { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="version")]
		public string Version { get; set; }
	}

	/// <summary>
	/// The identity of a dependent assembly (asm.v2 namespace).
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="assemblyIdentity", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class AssemblyIdentity2 {
		[System.Xml.Serialization.XmlAttribute(AttributeName="name")]
		public string Name { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="version")]
		public string Version { get; set; }
	}

	/// <summary>
	/// The identity inside a signature's manifest information (Authenticode namespace).
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="assemblyIdentity", Namespace="http://schemas.microsoft.com/windows/pki/2005/Authenticode")]
	public class AssemblyIdentity3 {
		[System.Xml.Serialization.XmlAttribute(AttributeName="name")]
		public string Name { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="version")]
		public string Version { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="hash", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class Hash {
		[System.Xml.Serialization.XmlElement(ElementName="DigestValue", Namespace="http://www.w3.org/2000/09/xmldsig#")]
		public string DigestValue { get; set; }
	}

	[System.Xml.Serialization.XmlRoot(ElementName="issuer", Namespace="urn:mpeg:mpeg21:2003:01-REL-R-NS")]
	public class Issuer {
	}

	/// <summary>
	/// A file the application manifest lists, by its path relative to the install folder.
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="file", Namespace="urn:schemas-microsoft-com:asm.v2")]
	public class File {
		[System.Xml.Serialization.XmlAttribute(AttributeName="name")]
		public string Name { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName="size")]
		public string Size { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="hash", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public Hash Hash { get; set; }
	}

	/// <summary>
	/// The deployment manifest (PokerShowdown.application): its identity carries the latest version.
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="assembly", Namespace="urn:schemas-microsoft-com:asm.v1")]
	public class DeploymentManifest {
		[System.Xml.Serialization.XmlElement(ElementName="assemblyIdentity", Namespace="urn:schemas-microsoft-com:asm.v1")]
		public AssemblyIdentity AssemblyIdentity { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="deployment", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public Deployment Deployment { get; set; }
	}

	/// <summary>
	/// The application manifest (PokerShowdown.exe.manifest): the dependencies and files to install.
	/// </summary>
	[System.Xml.Serialization.XmlRoot(ElementName="assembly", Namespace="urn:schemas-microsoft-com:asm.v1")]
	public class ApplicationManifest {
		[System.Xml.Serialization.XmlElement(ElementName="assemblyIdentity", Namespace="urn:schemas-microsoft-com:asm.v1")]
		public AssemblyIdentity AssemblyIdentity { get; set; }
		[System.Xml.Serialization.XmlElement(ElementName="dependency", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public System.Collections.Generic.List<Dependency> Dependency { get; set; } = new System.Collections.Generic.List<Dependency>();
		[System.Xml.Serialization.XmlElement(ElementName="file", Namespace="urn:schemas-microsoft-com:asm.v2")]
		public System.Collections.Generic.List<File> File { get; set; } = new System.Collections.Generic.List<File>();
	}
}
