/*
 * Stores camera parameter templates as archives made by the 7z.exe command-line archiver, each
 * holding one text file, and reads them back against a per-model XML specification. The save
 * methods write a temp text file with five header lines (model, firmware, id, protection flag,
 * password hash) and then one "name value" line per parameter, delete any old archive at Filename,
 * and run the archiver to pack it. The load methods extract the archive into a fresh temp folder
 * and read the header. They then load modelSettings\model_firmware.xml through
 * GetSettingsFilePath, index its Parameters elements by Name, and copy each matching template
 * value into that element before adding it to the caller's list; ReleaseExtraction then closes the
 * reader and removes the extraction. SaveParamsAsTemplate builds an XML description in memory
 * instead, and the exception classes format resource strings from ErrorMessages.
 */
using System;

using System.Collections.Generic;


using System.Xml;

using System.Diagnostics;

using System.IO;

using System.Windows.Forms;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using Peldatro.Camera;

namespace Peldatro.TemplateRepositor
{
	#region Exceptions
		
	/// <summary>
	/// Raised when the model's XML specification cannot be loaded or its path falls outside the
	/// settings folder; string.Format passes model as argument 0 and firmware as argument 1 into
	/// the resource text.
	/// </summary>
	[Serializable]
	public class SettingsFilesMissingException : DifferentPublishException
	{
		public SettingsFilesMissingException(string model, string firmware)
			: base(string.Format(ErrorMessages.SettingsFilesMissingException, model, firmware))
		{
            // publishVariant is inherited from DifferentPublishException; both public constructors
            // set it to Modal after the base message is built.
            this.publishVariant = PublishVariants.Modal;
        }

		public SettingsFilesMissingException(string model, string firmware,  Exception inner)
            : base(string.Format(ErrorMessages.SettingsFilesMissingException, model, firmware), inner)
        {
            this.publishVariant = PublishVariants.Modal;
        }

		/// <summary>
		/// Deserialization constructor for the Serializable exception pattern; it restores state
		/// only through the base and does not assign publishVariant itself.
		/// </summary>
		protected SettingsFilesMissingException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
	}

	/// <summary>
	/// Carries one parameter name in its resource-formatted message; all three constructors, the
	/// deserialization one included, set publishVariant to Modal.
	/// </summary>
	[Serializable]
	public class ParameterContentException : DifferentPublishException
	{
		public ParameterContentException(string name)
			: base(string.Format(ErrorMessages.ParameterContentException, name))
        {
            this.publishVariant = PublishVariants.Modal;
        }


		public ParameterContentException(string name, Exception inner)
            : base(string.Format(ErrorMessages.ParameterContentException, name), inner)
        {
            this.publishVariant = PublishVariants.Modal;
        }

		protected ParameterContentException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) 
        {
            this.publishVariant = PublishVariants.Modal;
        }
	}	

	/// <summary>
	/// Derives from BaseApplicationException of the Exception Management Application Block, and its
	/// message is the resource string as it stands, with no formatting arguments.
	/// </summary>
	[Serializable]
	public class SettingsFolderMissingException : BaseApplicationException
	{
		public SettingsFolderMissingException()
			: base(ErrorMessages.SettingsFolderMissingException) { }
		
		public SettingsFolderMissingException( Exception inner)
            : base(ErrorMessages.SettingsFolderMissingException, inner) { }

		protected SettingsFolderMissingException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
	}
	/// <summary>
	/// Thrown by the load methods when a Parameters element's Name cannot be added to the lookup
	/// dictionary, as with a duplicate name; the name goes into the resource message and the
	/// original error is kept as inner.
	/// </summary>
	[Serializable]
	public class TemplateFieldException : BaseApplicationException
	{
		public TemplateFieldException(string name)
			: base(string.Format(ErrorMessages.TemplateFieldException, name)) { }

		public TemplateFieldException(string name, Exception inner)
            : base(string.Format(ErrorMessages.TemplateFieldException, name), inner) { }

		protected TemplateFieldException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
	}
	#endregion

	public partial class TextTemplateRepositor : ITemplateRepositoryProvider
	{
		/// <summary>
		/// Archiver executable started for every pack and extract, always with the application's
		/// startup folder as working directory.
		/// </summary>
		public const string zipperName = "7z.exe";
		/// <summary>
		/// Passed to the archiver with -p both when packing and when extracting, so both directions
		/// use the same value.
		/// </summary>
		public const string password = "<ARCHIVE_PASSWORD>";
		/// <summary>
		/// Subfolder of the startup folder that holds one specification file per model and firmware
		/// pair; GetSettingsFilePath builds the full name.
		/// </summary>
		public const string settingsFilesFolder = "modelSettings";
		
		/// <summary>
		/// Archive path used by SaveToRepository, LoadFromRepository, LoadParamsFromRepository and
		/// SaveParamsToRepository, so it has to be set before any of them is called. It is quoted
		/// on the command line, so spaces in the path are allowed.
		/// </summary>
		public string Filename = "";

		#region ITemplateRepositoryProvider Members

		/// <summary>
		/// Writes the header and one text line per parameter node, then packs that text file into
		/// the archive at Filename. The id and the flag go out in their ToString forms, so the
		/// loaders can parse them back with new Guid and Convert.ToBoolean. A null pwdHash writes
		/// an empty line, which keeps the header at five lines.
		/// </summary>
		public void SaveToRepository(List<XmlNode> parameters,string model, string firmware, Guid id, bool isProtected, string pwdHash)
		{

            #region Создаём временный файл
            // Создаём временный файл
            string tempFile = Path.GetTempFileName();
			// GetTempFileName creates an empty, uniquely named file, which the writer then
			// overwrites. The header order below must match the five ReadLine calls in the load
			// methods.
			StreamWriter sw = new StreamWriter(tempFile);

			sw.WriteLine(model);
			sw.WriteLine(firmware);
            sw.WriteLine(id.ToString());
            sw.WriteLine(isProtected.ToString());
            sw.WriteLine(pwdHash);

			foreach (XmlNode node in parameters)
			{
				// Each node needs Name and Value children; otherwise SelectSingleNode returns
				// null, the line throws, and the exception leaves this method. The first space
				// separates name from value, so the value may itself contain spaces: Name "Title"
				// with Value "front door" gives the line "Title front door".
				sw.WriteLine(node.SelectSingleNode("Name").InnerText+" "+node.SelectSingleNode("Value").InnerText);
			}

			sw.Close();
			sw.Dispose();

            #endregion
			
			Process zip7 = new Process();
			zip7.StartInfo.FileName=TextTemplateRepositor.zipperName;
			zip7.StartInfo.WorkingDirectory = Application.StartupPath;
			zip7.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The archiver's a command adds to an existing archive, so the old file is removed
            // first. Otherwise entries from earlier saves would stay beside the new text file, and
            // the loaders, which read only the first extracted file, could pick an old one.
            if (File.Exists(Filename))
            {
                File.Delete(Filename);
            }

			// a adds files, -y answers yes to prompts, -r recurses, -ssw includes files that are
			// open for writing, and -p sets the password. The archive and temp file paths are
			// quoted, so paths with spaces stay single arguments.
			zip7.StartInfo.Arguments="a -y -r -ssw "+
										"-p"+password+" "+
										"\""+
										Filename+
										"\""+
										" "+
										"\""+
										tempFile+
										"\"";
			zip7.Start();
			// Waiting for exit makes sure the archiver has finished reading the temp file before
			// the next line deletes it.
			zip7.WaitForExit();
			
			File.Delete(tempFile);
			}

		/// <summary>
		/// Extracts the archive and reads its header into the ref arguments. Then, for each
		/// template line whose name the model's specification defines, it sets that specification
		/// node's Value text and adds the node to parameters. Any exception,
		/// SettingsFilesMissingException and TemplateFieldException included, is published through
		/// ExceptionManager and not rethrown, so the caller gets whatever was filled before the
		/// failure.
		/// </summary>
		public void LoadFromRepository(List<XmlNode> parameters, ref string model, ref string firmware, Guid id, ref bool isProtected, ref string pwdHash)
		{
			// Declared outside the try so the finally block can close the reader and delete the
			// folder even when extraction or parsing fails part way.
			DirectoryInfo extractDir = null;
			StreamReader sr = null;
			try
			{
				Process zip7 = new Process();
				zip7.StartInfo.FileName=TextTemplateRepositor.zipperName;
				zip7.StartInfo.WorkingDirectory = Application.StartupPath;
				zip7.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				
				// A random name under the temp folder gives each load its own empty directory, so
				// the only file found there afterwards is the one just extracted.
				string extractFolder = Path.GetTempPath()+Path.GetRandomFileName()+"\\";
				extractDir = new DirectoryInfo(extractFolder);
				extractDir.Create();

				// e extracts without the stored folder paths, -y overwrites without asking, and -o
				// sets the output folder; the path must follow -o directly, with no space in
				// between.
				zip7.StartInfo.Arguments="e"+
										" "+
										"-y"+
										" "+
										"-p"+password+" "+
										"\""+
										Filename+
										"\""+
										" "+
										"-o"+"\""+
										extractFolder+
										"\"";
				zip7.Start();
				zip7.WaitForExit();

				// The archive is expected to hold one text file, and the first file found is
				// taken. If extraction produced nothing, files[0] throws IndexOutOfRangeException,
				// which the outer catch publishes.
				FileInfo[] files=extractDir.GetFiles();
				string templateFile=files[0].FullName;

                sr = new StreamReader(templateFile);
                // The five header lines are read in the order SaveToRepository writes them; every
                // line after them is a parameter line.
                model = sr.ReadLine();
                firmware=sr.ReadLine();
                id = new Guid(sr.ReadLine());
                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
                // FormatException for other text; a null from a file that ends early yields false.
                isProtected=Convert.ToBoolean(sr.ReadLine());
                pwdHash = sr.ReadLine();
				
				XmlDocument settings=new XmlDocument();

                //Загружаем спецификацию для этой модели
				try
				{
					// The load is wrapped so that any failure, GetSettingsFilePath rejecting the
					// path included, reaches the publisher as SettingsFilesMissingException with
					// the original error as inner.
					settings.Load(GetSettingsFilePath(model, firmware));
				}
				catch(Exception error)
				{
					throw new SettingsFilesMissingException(model, firmware, error);
				}

				// //Parameters selects every Parameters element at any depth, which matches the
				// layout SaveParamsAsTemplate builds.
				XmlNodeList paramNodes = settings.SelectNodes("//Parameters");
				Dictionary<string,XmlNode> paramDictionary=new Dictionary<string,XmlNode>();
				//Заполняем словарь с именем в ключе
				foreach (XmlNode node in paramNodes)
				{
					try
					{
						// Elements without a Name child are skipped. A second element with the
						// same Name makes Add throw ArgumentException, which is rewrapped as
						// TemplateFieldException naming the duplicate.
						if (node.SelectSingleNode("Name") != null)
						{
							paramDictionary.Add(node.SelectSingleNode("Name").InnerText, node);
						}
					}
					catch(Exception error)
					{
						throw new TemplateFieldException(node.SelectSingleNode("Name").InnerText, error);
					}
				}

				#region Разбираем файл-шаблон
				string templateLine = "";
                while ((templateLine = sr.ReadLine()) != null)
                {
                    // Splits on single spaces. The first word is the name, and the rest is
                    // rejoined with single spaces, so runs of spaces survive. "Title front door"
                    // gives name "Title" and value "front door"; "Zoom 5" takes the two-word
                    // branch and gives "5".
                    string[] words = templateLine.Split(' ');
                    string name = words[0];
                    string value = "";
                    if (words.Length == 2)
                    {
                        value = templateLine.Split(' ')[1];
                    }
                    else
                    {
                        for (int i = 1; i < words.Length; i++)
                        {
                            value = value + words[i] + " ";
                        }
                        // Drops the trailing space the loop appended. For a line with no space,
                        // value is still empty here, so Remove(-1) throws
                        // ArgumentOutOfRangeException and the load ends through the outer catch.
                        value = value.Remove(value.Length - 1);
                    }
					
					//Если файласпецификации описывает такой параметр, показываем его в шаблоне
					if (paramDictionary.ContainsKey(name))
					{
						// Lines whose name the specification lacks are ignored. The specification
						// node itself is changed and added, so parameters receives nodes that
						// belong to the settings document, in template-file order.
						XmlNode node = paramDictionary[name];
						node.SelectSingleNode("Value").InnerText = value;
						parameters.Add(node);
					}
                }
				#endregion

            }
			catch (Exception error)
			{
				 // The failure is published, not thrown, so the method still returns normally, and
				 // parameters and the ref fields may be only partly filled.
				 ExceptionManager.Publish(error);
			}
			finally
			{
				// Runs after both success and failure, so the reader's handle is released and the
				// temp extraction is removed.
				ReleaseExtraction(sr, extractDir);
			}
		}

		/// <summary>
		/// Follows the same extraction, header and specification steps as LoadFromRepository, but
		/// it cuts the value differently and passes each updated node through convertNode, so the
		/// list receives SettingsItemDescription items. It reads the files that
		/// SaveParamsToRepository writes.
		/// </summary>
		public void LoadParamsFromRepository(List<SettingsItemDescription> parameters, ref string model, ref string firmware, Guid id, ref bool isProtected, ref string pwdHash)
		{
			DirectoryInfo extractDir = null;
			StreamReader sr = null;
			try
			{
				Process zip7 = new Process();
				zip7.StartInfo.FileName = TextTemplateRepositor.zipperName;
				zip7.StartInfo.WorkingDirectory = Application.StartupPath;
				zip7.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

				string extractFolder = Path.GetTempPath() + Path.GetRandomFileName() + "\\";
				extractDir = new DirectoryInfo(extractFolder);
				extractDir.Create();

				zip7.StartInfo.Arguments = "e" +
										" " +
										"-y" +
										" " +
										"-p" + password + " " +
										"\"" +
										Filename +
										"\"" +
										" " +
										"-o" + "\"" +
										extractFolder +
										"\"";
				zip7.Start();
				zip7.WaitForExit();

				// As in LoadFromRepository, only the first extracted file is read, and an empty
				// extraction throws here.
				FileInfo[] files = extractDir.GetFiles();
				string parameterFile = files[0].FullName;

                sr = new StreamReader(parameterFile);
                // SaveParamsToRepository writes Guid.Empty, "false" and an empty password line, so
                // a file from that method loads with isProtected false and pwdHash as an empty
                // string.
                model = sr.ReadLine();
                firmware = sr.ReadLine();
                id = new Guid(sr.ReadLine());
                isProtected = Convert.ToBoolean(sr.ReadLine());
                pwdHash = sr.ReadLine();

                XmlDocument settings = new XmlDocument();

                //Загружаем спецификацию для этой модели
                try
                {
                    settings.Load(GetSettingsFilePath(model, firmware));
                }
                catch (Exception error)
                {
                    throw new SettingsFilesMissingException(model, firmware, error);
                }

                XmlNodeList paramNodes = settings.SelectNodes("//Parameters");
                Dictionary<string, XmlNode> paramDictionary = new Dictionary<string, XmlNode>();
                //Заполняем словарь с именем в ключе
                foreach (XmlNode node in paramNodes)
                {
                    try
                    {
                        if (node.SelectSingleNode("Name") != null)
                        {
                            paramDictionary.Add(node.SelectSingleNode("Name").InnerText, node);
                        }
                    }
                    catch(Exception error)
                    {
                        throw new TemplateFieldException(node.SelectSingleNode("Name").InnerText, error);
                    }
                }
                #region Разбираем файл-шаблон
                string templateLine = "";
                while ((templateLine = sr.ReadLine()) != null)
                {
                    string name = templateLine.Split(' ')[0];
                    // The value is everything after the first space, kept exactly as written:
                    // "Days 1|0|3" gives name "Days" and value "1|0|3", and "Days " gives an empty
                    // value. A line with no space makes Substring start past the end and throw
                    // ArgumentOutOfRangeException, which the outer catch publishes.
                    string value = templateLine.Substring(name.Length + 1);

                    //Если файласпецификации описывает такой параметр, показываем его в шаблоне
                    if (paramDictionary.ContainsKey(name))
                    {
                        XmlNode node = paramDictionary[name];
                        node.SelectSingleNode("Value").InnerText = value;
                        // The node is updated and then handed to convertNode, and that result is
                        // added to the list in template-file order.
                        parameters.Add(convertNode(node));
                    }
                }
                #endregion

            }
            catch (Exception error)
            {
                ExceptionManager.Publish(error);
            }
            finally
            {
                ReleaseExtraction(sr, extractDir);
            }
        }

        /// <summary>
        /// Writes a five-line header with an empty Guid, a "false" protection flag and an empty
        /// password line, then one "name value" line per item, and packs the file the same way
        /// SaveToRepository does. MAC and WF_MAC items are left out, so a load of this file never
        /// restores them.
        /// </summary>
        public void SaveParamsToRepository(List<SettingsItemDescription> parameters, string model, string firmware)
        {
            #region Создаём временный файл
            string tempFile = Path.GetTempFileName();
            StreamWriter sw = new StreamWriter(tempFile);

            sw.WriteLine(model);
            sw.WriteLine(firmware);

            Guid id = Guid.Empty;
            sw.WriteLine(id.ToString());
            sw.WriteLine("false");
            sw.WriteLine();

            foreach (SettingsItemDescription item in parameters)
            {
                if (item.name == "MAC" || item.name == "WF_MAC") continue;

                // An item whose type has no case here writes no line at all.
                switch (item.type)
                {
                    case SettingsItemTypes.enumerated:
                        // A negative selection index is stored back on the item as 0 before it is
                        // written, so the caller's item changes too.
                        if (item.selvalIndex < 0)
                        {
                            item.selvalIndex = 0;
                        }
                        sw.WriteLine(item.name + " " + item.selvalIndex);
                        break;
                    case SettingsItemTypes.integer:
                        sw.WriteLine(item.name + " " + item.defval);
                        break;
                    case SettingsItemTypes.str:
                        sw.WriteLine(item.name + " " + item.defstrval);
                        break;
                    case SettingsItemTypes.check:
                        // Check is written through its ToString; a bool value would come out as
                        // "True" or "False".
                        sw.WriteLine(item.name + " " + item.Check);
                        break;
                    case SettingsItemTypes.mulEnum:
                        // The name and its trailing space are written first, so an empty list
                        // still gives the line "name ", which loads as an empty value. Selections
                        // are joined with "|" and negatives are written as 0: {2, -1, 3} gives
                        // "2|0|3".
                        sw.Write(item.name + " ");
                        string muenout = "";
                        foreach (int val in item.multiSel)
                        {
                            if (val < 0)
                            {
                                muenout = muenout + 0 + "|";
                            }
                            else
                            {
                                muenout = muenout + val + "|";
                            }
                        }
                        // Contains("|") is true only when at least one value was appended, so the
                        // final separator is removed only then.
                        if (muenout.Contains("|"))
                        {
                            muenout = muenout.Remove(muenout.Length - 1);
                        }
                        sw.WriteLine(muenout);
                        break;
                    case SettingsItemTypes.mulInt:
                        sw.Write(item.name + " ");
                        string muinout = "";
                        foreach (int val in item.multiVal)
                        {
                            muinout = muinout + val + "|";
                        }
                        if (muinout.Contains("|"))
                        {
                            muinout = muinout.Remove(muinout.Length - 1);
                        }
                        sw.WriteLine(muinout);
                        break;
                    case SettingsItemTypes.mulStr:
                        sw.Write(item.name + " ");
                        string mustout = "";
                        foreach (string val in item.multiStr)
                        {
                            mustout = mustout + val + "|";
                        }
                        if (mustout.Contains("|"))
                        {
                            mustout = mustout.Remove(mustout.Length - 1);
                        }
                        sw.WriteLine(mustout);
                        break;
                    case SettingsItemTypes.mulCheck:
                        sw.Write(item.name + " ");
                        string outs = "";
                        // Each flag is written in bool.ToString form, so {true, false} gives
                        // "True|False", unlike SaveParamsAsTemplate, which lowercases them.
                        foreach (bool val in item.multiCheck)
                        {
                            outs = outs + val.ToString() + "|";
                        }
                        if (outs.Contains("|"))
                        {
                            outs = outs.Remove(outs.Length - 1);
                        }
                        sw.WriteLine(outs);
                        break;
                    case SettingsItemTypes.schedule:
                        // The as cast gives null for a varObj that is not a CamSchedule, and the
                        // ToString call then throws; the exception leaves this method because it
                        // has no catch.
                        sw.WriteLine(item.name + " " + (item.varObj as CamSchedule).ToString());
                        break;
                    case SettingsItemTypes.mulSchedule:
                        sw.Write(item.name + " ");
                        string mulsout = "";
                        // foreach casts each element of multiVarObj to CamSchedule and throws
                        // InvalidCastException for any other type.
                        foreach (CamSchedule val in item.multiVarObj)
                        {
                            mulsout = mulsout + val.ToString() + "|";
                        }
                        if (mulsout.Contains("|"))
                        {
                            mulsout = mulsout.Remove(mulsout.Length - 1);
                        }
                        sw.WriteLine(mulsout);
                        break;
                }

            }

            sw.Close();
			sw.Dispose();
			#endregion
			
			Process zip7 = new Process();
			zip7.StartInfo.FileName=TextTemplateRepositor.zipperName;
			zip7.StartInfo.WorkingDirectory = Application.StartupPath;
			zip7.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			
			// The add command would otherwise append to the existing archive, for the same reason
			// as in SaveToRepository.
			if (File.Exists(Filename))
			{
				File.Delete(Filename);
			}

			zip7.StartInfo.Arguments="a -y -r -ssw "+
				"-p"+password+" "+
				"\""+
				Filename+
				"\""+
				" "+
				"\""+
				tempFile+
				"\"";
			zip7.Start();
			zip7.WaitForExit();
			
			// The temp file is deleted only after the archiver has exited, because the archiver
			// reads it while packing.
			File.Delete(tempFile);
		}

        /// <summary>
        /// Builds an XML description of the items in memory only: a ParameterDefinitions root with
        /// Model and Firmware, then one Parameters element per item that holds Name, Path, ru-RU,
        /// en-US and a typed Value. Nothing is written to disk, and Filename is not used. Only
        /// items named MAC are skipped, so WF_MAC stays in, unlike in SaveParamsToRepository.
        /// </summary>
        public void SaveParamsAsTemplate(List<SettingsItemDescription> parameters, string model, string firmware, out XmlDocument camDescription)
        {
            camDescription = new XmlDocument();
            //Пишем XML-объявление
            XmlDeclaration declaration = camDescription.CreateXmlDeclaration("1.0", "utf-8", null);
            //Создаём корневой элемент
            XmlElement root = camDescription.CreateElement("ParameterDefinitions");

            // The document is still empty, so DocumentElement is null and InsertBefore with a null
            // reference node appends the declaration. The root is appended after it, which gives
            // the declaration-first order XML requires.
            camDescription.InsertBefore(declaration, camDescription.DocumentElement);
            camDescription.AppendChild(root);

            //Модель и прошивка
            XmlElement modelElement = camDescription.CreateElement("Model");
            XmlText modelText = camDescription.CreateTextNode(model);
            root.AppendChild(modelElement);
            modelElement.AppendChild(modelText);

            XmlElement firmwareElement = camDescription.CreateElement("Firmware");
            XmlText firmwareText = camDescription.CreateTextNode(firmware);
            root.AppendChild(firmwareElement);
            firmwareElement.AppendChild(firmwareText);

            // An exception from any item ends the loop through the empty catch. Earlier items stay
            // in the document, and the failing item is absent because its Parameters element is
            // attached only after its Value content has been computed.
            try
            {
                for (int n = 0; n < parameters.Count; n++)
                {
                    SettingsItemDescription item = parameters[n];

                    if (item.name == "MAC") continue;

                    XmlElement parameters_el = camDescription.CreateElement("Parameters");

                    XmlElement paramName = camDescription.CreateElement("Name");
                    XmlText paramNameText = camDescription.CreateTextNode(item.name);

                    XmlElement directory = camDescription.CreateElement("Path");
                    // Path is the group and the name joined with nothing in between: group
                    // "Video/" and name "Fps" give "Video/Fps", so any separator has to come from
                    // the group text.
                    XmlText directoryText = camDescription.CreateTextNode(item.group + item.name);

                    XmlElement ruPath = camDescription.CreateElement("ru-RU");
                    XmlText ruPathText = camDescription.CreateTextNode(item.ruPath);

                    XmlElement enPath = camDescription.CreateElement("en-US");
                    XmlText enPathText = camDescription.CreateTextNode(item.enPath);

                    XmlElement paramValue = camDescription.CreateElement("Value");

                    string content = "";
                    switch (item.type)
                    {
                        case SettingsItemTypes.enumerated:
                            {
                                paramValue.SetAttribute("type", "enum");

                                string cont = "";
                                // Allowed values are joined with commas for the values attribute:
                                // {"Off", "On"} gives "Off,On". The cont != "" test skips trimming
                                // when there are no values.
                                foreach (string val in item.values)
                                {
                                    cont = cont + val + ",";
                                }
                                if (cont != "")
                                {
                                    cont = cont.Remove(cont.Length - 1);
                                }
                                paramValue.SetAttribute("values", cont);

                                string ruCont = "";
                                if (item.ruValueNames == null)
                                {
                                    // Missing Russian names are filled with a copy of values and
                                    // stored back on the item, so the ru-RU attribute then repeats
                                    // the values list, and the item keeps that copy after this
                                    // call.
                                    item.ruValueNames = new string[item.values.Length];
                                    Array.Copy(item.values, item.ruValueNames, item.values.Length);
                                }
                                    foreach (string val in item.ruValueNames)
                                    {
                                        ruCont = ruCont + val + ",";
                                    }
                                if (ruCont != "")
                                {
                                    ruCont = ruCont.Remove(ruCont.Length - 1);
                                }
                                paramValue.SetAttribute("ru-RU", ruCont);

                                string enCont = "";
                                if (item.enValueNames == null)
                                {
                                    // The same fallback applies to the English names, which again
                                    // writes the copy back to the item.
                                    item.enValueNames = new string[item.values.Length];
                                    Array.Copy(item.values, item.enValueNames, item.values.Length);
                                }
                                    foreach (string val in item.enValueNames)
                                    {
                                        enCont = enCont + val + ",";
                                    }
                                if(enCont != "")
                                {
                                    enCont = enCont.Remove(enCont.Length - 1);
                                }
                                paramValue.SetAttribute("en-US", enCont);

                                // The content is the selected index, and a negative index is
                                // written as 0 (-1 becomes "0") without changing the item, unlike
                                // in SaveParamsToRepository.
                                if (item.selvalIndex >= 0)
                                {
                                    content = item.selvalIndex.ToString();
                                }
                                else
                                {
                                    content = "0";
                                }
                            }
                            break;
                        case SettingsItemTypes.integer:
                            paramValue.SetAttribute("type", "int");
                            // min and max become attributes, and the default value becomes the
                            // element's text.
                            paramValue.SetAttribute("min", item.minval.ToString());
                            paramValue.SetAttribute("max", item.maxval.ToString());
                            content = item.defval.ToString();
                            break;
                        case SettingsItemTypes.str:
                            paramValue.SetAttribute("type", "string");
                            paramValue.SetAttribute("maxlen", item.maxlen.ToString());
                            content = item.defstrval;
                            break;
                        case SettingsItemTypes.check:
                            paramValue.SetAttribute("type", "checkbox");
                            // Lowercased, so the text reads "true" or "false".
                            content = item.Check.ToString().ToLower();
                            break;
                        case SettingsItemTypes.mulEnum:
                            {
                                paramValue.SetAttribute("type", "mulEnum");

                                string cont = "";
                                foreach (string val in item.values)
                                {
                                    cont = cont + val + ",";
                                }
                                if (cont != "")
                                {
                                    cont = cont.Remove(cont.Length - 1);
                                }
                                paramValue.SetAttribute("values", cont);

                                string ruCont = "";
                                if (item.ruValueNames == null)
                                {
                                    item.ruValueNames = new string[item.values.Length];
                                    Array.Copy(item.values, item.ruValueNames, item.values.Length);
                                }
                                    foreach (string val in item.ruValueNames)
                                    {
                                        ruCont = ruCont + val + ",";
                                    }
                                if (ruCont != "")
                                {
                                    ruCont = ruCont.Remove(ruCont.Length - 1);
                                }
                                paramValue.SetAttribute("ru-RU", ruCont);

                                string enCont = "";
                                if (item.enValueNames == null)
                                {
                                    item.enValueNames = new string[item.values.Length];
                                    Array.Copy(item.values, item.enValueNames, item.values.Length);
                                }
                                    foreach (string val in item.enValueNames)
                                    {
                                        enCont = enCont + val + ",";
                                    }
                                if (enCont != "")
                                {
                                    enCont = enCont.Remove(enCont.Length - 1);
                                }
                                paramValue.SetAttribute("en-US", enCont);

                                // Selections are joined with "|", with negatives again written as
                                // 0: {1, -1} gives "1|0".
                                foreach (int val in item.multiSel)
                                {
                                    if (val >= 0)
                                    {
                                        content = content + val + "|";
                                    }
                                    else
                                    {
                                        content = content + 0 + "|";
                                    }
                                }
                                if(content != "")
                                {
                                    content = content.Remove(content.Length - 1);
                                }
                            }
                            break;
                        case SettingsItemTypes.mulInt:
                            {
                                paramValue.SetAttribute("type", "mulInt");
                                // One min and max pair covers every value in the list.
                                paramValue.SetAttribute("min", item.minval.ToString());
                                paramValue.SetAttribute("max", item.maxval.ToString());

                                foreach (int val in item.multiVal)
                                {
                                    content = content + val.ToString() + "|";
                                }
                                if (content != "")
                                {
                                    content = content.Remove(content.Length - 1);
                                }
                            }
                            break;
                        case SettingsItemTypes.mulStr:
                            {
                                paramValue.SetAttribute("type", "mulString");
                                paramValue.SetAttribute("maxlen", item.maxlen.ToString());

                                foreach (string val in item.multiStr)
                                {
                                    content = content + val + "|";
                                }
                                if (content != "")
                                {
                                    content = content.Remove(content.Length - 1);
                                }
                            }
                            break;
                        case SettingsItemTypes.mulCheck:
                            paramValue.SetAttribute("type", "mulCheck");
                            foreach (bool val in item.multiCheck)
                            {
                                // Lowercased and joined: {true, false} gives "true|false".
                                content = content + val.ToString().ToLower() + "|";
                            }
                            if (content != "")
                            {
                                content = content.Remove(content.Length - 1);
                            }
                            break;
                        case SettingsItemTypes.schedule:
                            paramValue.SetAttribute("type", "schedule");
                            // The as cast gives null for a varObj that is not a CamSchedule;
                            // ToString then throws, and the loop ends through the empty catch.
                            content = (item.varObj as CamSchedule).ToString();
                            break;
                        case SettingsItemTypes.mulSchedule:
                            {
                                paramValue.SetAttribute("type", "mulSchedule");
                                foreach (CamSchedule cs in item.multiVarObj)
                                {
                                    content = content + cs.ToString() + "|";
                                }
                                if (content != "")
                                {
                                    content = content.Remove(content.Length - 1);
                                }
                            }
                            break;
                    }

                    // content stays empty for a type with no case above, so such an item gets a
                    // Value element with no attributes and no text.
                    XmlText paramText = camDescription.CreateTextNode(content);

                    // The element is attached to the root first and its children after that; each
                    // child is appended once, giving the order Name, Path, ru-RU, en-US, Value.
                    root.AppendChild(parameters_el);
                    parameters_el.AppendChild(paramName);
                    parameters_el.AppendChild(directory);
                    parameters_el.AppendChild(ruPath);
                    parameters_el.AppendChild(enPath);
                    parameters_el.AppendChild(paramValue);
                    paramName.AppendChild(paramNameText);
                    directory.AppendChild(directoryText);
                    ruPath.AppendChild(ruPathText);
                    enPath.AppendChild(enPathText);
                    paramValue.AppendChild(paramText);
                }
            }
            catch
            {
            }
        }
		#endregion

		/// <summary>
		/// Closes the template file read from an extraction and deletes the extraction folder;
		/// a failure here is ignored.
		/// </summary>
		private static void ReleaseExtraction(StreamReader sr, DirectoryInfo extractDir)
		{
			try
			{
				// The reader is closed before the folder is deleted because Windows will not
				// delete a file that is still open; Delete(true) then removes the extracted file
				// along with the folder.
				if (sr != null)
				{
					sr.Close();
				}
				if (extractDir != null && extractDir.Exists)
				{
					extractDir.Delete(true);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds the startup folder\modelSettings\model_firmware.xml path: model "CamA" and
		/// firmware "1.2" give "...\modelSettings\CamA_1.2.xml". Both paths are normalized with
		/// GetFullPath, and the result must start with the folder plus a trailing separator. A
		/// model such as "..\x" resolves outside the folder, and "..\modelSettings2\x" lands in a
		/// sibling that does not match the prefix, so both throw SettingsFilesMissingException. The
		/// comparison ignores case, as Windows paths do.
		/// </summary>
		private static string GetSettingsFilePath(string model, string firmware)
		{
			string baseFolder = Path.GetFullPath(Path.Combine(Application.StartupPath, settingsFilesFolder));
			string basePrefix = baseFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseFolder, model + "_" + firmware + ".xml"));
			if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new SettingsFilesMissingException(model, firmware);
			}
			return fullPath;
		}
	}
}
