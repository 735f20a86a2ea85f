/*
 * Builds a license as a small XML document holding one account's fields, encrypts the XML text
 * with a key made from the password followed by the nodelock, and writes the bytes to a .lic file
 * under a folder in local application data. BuildLicense returns the file path. DumpDateTime and
 * MakeParameter create the elements that BuildLicense nests under Maproom, accounts and account.
 * SendLicenseByEmail stands apart and only opens a mailto link.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace SyviMex.Maproom {
	public class LicenseMethods {
		/// <summary>
		/// This field is public, so callers can point it elsewhere before calling BuildLicense.
		/// </summary>
		public string rootfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Maproom licenses");

		// The first param is the XmlDocument and the second is the DateTime to dump.  
		// It writes the year, month, day and hour as attributes of a "datetime" element.  
		//  xmlDoc - A reference to an XmlDocument object.
		//  DateTime - A variable of type DateTime to output as an XML element
		private XmlElement DumpDateTime(
				XmlDocument xmlDoc, DateTime DateTime) {
			XmlElement xmlDummyDate;
			xmlDummyDate = xmlDoc.CreateElement("datetime");
			xmlDummyDate.SetAttribute("year", DateTime.Year.ToString());
			xmlDummyDate.SetAttribute("month", DateTime.Month.ToString());
			xmlDummyDate.SetAttribute("day", DateTime.Day.ToString());
			// Only the year, month, day and hour are kept; minutes, seconds and the DateTime kind
			// are lost.
			xmlDummyDate.SetAttribute("hour", DateTime.Hour.ToString());
			return xmlDummyDate;
		}

		private XmlElement MakeParameter(XmlDocument xmlDoc, string paramName, string paramType, string value, XmlElement element) {
			// <parameter name="code" type="int"><value>15</value></parameter>

			XmlElement xmlParameter = xmlDoc.CreateElement("parameter");
			xmlParameter.SetAttribute("name", paramName);
			xmlParameter.SetAttribute("type", paramType);

			XmlElement xmlValue = xmlDoc.CreateElement("value");
			xmlParameter.AppendChild(xmlValue);

			// A supplied element takes precedence over value. A null value with no element becomes
			// the text "undefined", while an empty string stays empty.
			if (element != null) {
				xmlValue.AppendChild(element);
			} else {
				if (value == null) xmlValue.InnerText = "undefined";
				else xmlValue.InnerText = value;
			}

			return xmlParameter;
		}

		public string BuildLicense(string email, string nodelock, string account_type, DateTime start_date, string name, string privateKey, string password) {
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement xmlMaproom = xmlDoc.CreateElement("Maproom");
			XmlElement xmlAccounts = xmlDoc.CreateElement("accounts");
			XmlElement xmlAccount = xmlDoc.CreateElement("account");

			xmlDoc.AppendChild(xmlMaproom);
			xmlMaproom.AppendChild(xmlAccounts);
			xmlAccounts.AppendChild(xmlAccount);

			XmlElement sd = DumpDateTime(xmlDoc, start_date);

			xmlAccount.AppendChild(MakeParameter(xmlDoc, "name", "string", name, null));
			xmlAccount.AppendChild(MakeParameter(xmlDoc, "email", "string", email, null));
			xmlAccount.AppendChild(MakeParameter(xmlDoc, "nodelock", "string", nodelock, null));
			xmlAccount.AppendChild(MakeParameter(xmlDoc, "account_type", "string", account_type, null));
			xmlAccount.AppendChild(MakeParameter(xmlDoc, "privatekey", "string", privateKey, null));
			xmlAccount.AppendChild(MakeParameter(xmlDoc, "start_date", "datetime", null, sd));


			// The name goes into the file name unchanged; for example, "Site1" gives
			// Maproom_license_Site1.lic. A null name gives Maproom_license_.lic, even though the
			// XML stores "undefined" for it.
			string filepath = Path.Combine(rootfolder, "Maproom_license_" + name + ".lic");
			Debug.WriteLine("filepath {0}", filepath);
			// Deleting before the folder exists throws, and that is swallowed here. This is why
			// the delete can come before CreateDirectory.
			try {
				File.Delete(filepath);
			} catch { }
			Directory.CreateDirectory(rootfolder);

			//Encode
			string theText = xmlDoc.OuterXml;
			Debug.WriteLine("theText length {0}", theText.Length);
			Crypto crypto = new Crypto();
			// Decryption needs the same password and nodelock. Because they are simply
			// concatenated, "ab" with "c" gives the same key as "a" with "bc".
			byte[] newbytes = crypto.Encrypt(theText, password + nodelock);
			File.WriteAllBytes(filepath, newbytes);

			return filepath;
		}

		public void SendLicenseByEmail(string toAddress) {
			String link = String.Format("mailto:{0}?subject=Maproom License request", toAddress);
			// The %0d%0a sequences are encoded CR LF line breaks. The address serves as both the
			// recipient and the greeting.
			link += String.Format("&body=Dear {0},%0d%0a%0d%0aI've attached the Maproom license. Have fun mapping!%0d%0a%0d%0aBest%0d%0a", toAddress);
			// Hands the link to whatever handler the system has registered for mailto and returns
			// without waiting for it.
			System.Diagnostics.Process.Start(link);
		}
	}
}
