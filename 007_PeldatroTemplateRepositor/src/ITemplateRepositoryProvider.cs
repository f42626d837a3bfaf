/*
 * Declares the operations for storing and reading camera parameter templates: two methods exchange
 * raw XmlNode lists, two more read or write SettingsItemDescription lists, and a fifth turns such
 * a list into an XmlDocument description. Load methods return model, firmware, protection flag and
 * password through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Peldatro.Camera;

namespace Peldatro.TemplateRepositor
{
	public interface ITemplateRepositoryProvider
	{
		void SaveToRepository(List<XmlNode> parameters,string model,string firmware,Guid id,bool isProtected,string password);
		void LoadFromRepository(List<XmlNode> parameters, ref string model, ref string firmware, Guid id, ref bool isProtected, ref string password);
	    void LoadParamsFromRepository(List<SettingsItemDescription> parameters, ref string model, ref string firmware, Guid id, ref bool isProtected, ref string password);
	    void SaveParamsToRepository(List<SettingsItemDescription> parameters, string model, string firmware);
	    void SaveParamsAsTemplate(List<SettingsItemDescription> parameters, string model, string firmware, out XmlDocument camDescription);
	}
}
