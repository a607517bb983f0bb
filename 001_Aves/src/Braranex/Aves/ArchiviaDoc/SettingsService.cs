/*
 * Persists message display settings as UTF-8 XML in a file. Load first makes sure the file exists
 * by calling Save with the current values. It then reads the text back and hands it, together with
 * this instance, to ObjectsUtils.LoadInstanceFromXML. Save serializes the instance through
 * ObjectsUtils.ConvertToXML, removes the old file and writes the new text. Both methods catch
 * every exception and report the outcome only through their bool result.
 */
using Aves.Net.Tools.SDK.Core;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Text;
using System.Xml.Serialization;

namespace BraraNex.Aves.ArchiviaDoc
{
    public class SettingsService
    {
        private int _SettingsFileVersion;
        private MessagesSettingsInfo _Messages;

        public SettingsService()
        {
            // A fresh instance carries version 1 and a Messages block with all four flags false,
            // so the file that Load writes when none exists has these values.
            this.SettingsFileVersion = 1;
            this.Messages = new MessagesSettingsInfo();
        }

        /// <summary>
        /// The serialization attributes put the version in a Version attribute and the flags under
        /// a Messages element. Renaming them changes the file format that existing files are read
        /// with.
        /// </summary>
        [XmlAttribute("Version")]
        public int SettingsFileVersion
        {
            get
            {
                return this._SettingsFileVersion;
            }
            set
            {
                this._SettingsFileVersion = value;
            }
        }

        [XmlElement("Messages")]
        public MessagesSettingsInfo Messages
        {
            get
            {
                return this._Messages;
            }
            set
            {
                this._Messages = value;
            }
        }

        public bool Load(string filePath)
        {
            bool Load;
            try
            {
                // Controllo l'esistenza del file
                if (!System.IO.File.Exists(filePath))
                {
                    // If this Save fails, it returns false without throwing. The ReadAllText below
                    // then throws on the missing file, so Load still returns false.
                    this.Save(filePath);
                }
                // Lettura dell'XML del Setting
                string XMLString = System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                string tXMLString = XMLString;
                SettingsService TempInstance = this;
                ObjectsUtils.LoadInstanceFromXML<SettingsService>(tXMLString, ref TempInstance);
                // Restituisco l'esito positivo
                Load = true;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Gestione Errore di Inizializzazione
                Exception Exp = ex;
                // Any failure, from a missing directory to malformed XML, yields false and the
                // exception is dropped. The caller cannot tell which step failed.
                Load = false;
                ProjectData.ClearProjectError();
            }
            return Load;
        }
        public bool Save(string filePath)
        {
            bool Save;
            try
            {
                // Creazione dell'XML dalla classe
                string xml = ObjectsUtils.ConvertToXML(this, false, true, System.Text.Encoding.UTF8);
                // Salvataggio nel file
                FilesUtils.TryToDelete(filePath);
                // WriteAllText with Encoding.UTF8 writes a byte order mark at the start of the
                // file, which ReadAllText in Load recognises.
                System.IO.File.WriteAllText(filePath, xml, System.Text.Encoding.UTF8);
                Save = true;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Gestione Errore di salvataggio
                Exception Exp = ex;
                Save = false;
                ProjectData.ClearProjectError();
            }
            return Save;
        }

        /// <summary>
        /// Holds four independent flags, all false by default, each written as its own element of
        /// the same name.
        /// </summary>
        public class MessagesSettingsInfo
        {
            private bool _HideInfoMessages;
            private bool _HideAlertMessages;
            private bool _HideErrorMessages;
            private bool _HideRequestMessages;

            public MessagesSettingsInfo()
            {
            }

            [XmlElement("HideInfoMessages")]
            public bool HideInfoMessages
            {
                get
                {
                    return this._HideInfoMessages;
                }
                set
                {
                    this._HideInfoMessages = value;
                }
            }

            [XmlElement("HideAlertMessages")]
            public bool HideAlertMessages
            {
                get
                {
                    return this._HideAlertMessages;
                }
                set
                {
                    this._HideAlertMessages = value;
                }
            }

            [XmlElement("HideErrorMessages")]
            public bool HideErrorMessages
            {
                get
                {
                    return this._HideErrorMessages;
                }
                set
                {
                    this._HideErrorMessages = value;
                }
            }

            [XmlElement("HideRequestMessages")]
            public bool HideRequestMessages
            {
                get
                {
                    return this._HideRequestMessages;
                }
                set
                {
                    this._HideRequestMessages = value;
                }
            }
        }
    }
}
