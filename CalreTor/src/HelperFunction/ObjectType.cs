/*
 * Reads a CANopen device description XML file into a flat list of writable object entries.
 * SetFilePath stores the path, and StartParserReadObjects loads it later, so SetFilePath must be
 * called first. StartParserReadObjects selects every CANopenObject under the profile body and
 * hands them to SetObjectList. SetObjectList turns each one into one or more ObjectType records
 * and appends them to ListObjFile. Callers then read the results through GetNumObjectDbase and
 * GetObjectElement. Caught errors are shown in a MessageBox and reported as an integer return
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace CalreTor.HelperFunction
{
    /// <summary>
    /// One parsed entry. Index and SubIndex locate it, RW is true on every entry the parser stores,
    /// DataType stays 0 when the file gives none, and ActualValue keeps the attribute's raw text
    /// without conversion.
    /// </summary>
    class ObjectType
    {
        public UInt16 Index;
        public byte   SubIndex;
        public byte   StructType;
        public byte   DataType;
        public Boolean   RW;
        public byte SubNumber;
        public string Name ;
        public string ActualValue ;
    }

    class ParserFile
    {
        XmlDocument doc;
        /// <summary>
        /// The only assignment in this class sets NumDevices to 0, so GetNumDevices returns 0 after
        /// any parse.
        /// </summary>
        int NumDevices;
        string FilePathName;

        /// <summary>
        /// Entries build up across parses: nothing here clears this list, so calling
        /// StartParserReadObjects twice appends a second set of entries.
        /// </summary>
        List<ObjectType> ListObjFile  = new List<ObjectType>() ;
        


        public void  SetFilePath(string FileName)
        {
            FilePathName = FileName;
        }

        /// <summary>
        /// Returns SetObjectList's code (0 on success, 0x8000 or 0x8001), 1 for malformed XML, or 2
        /// for an IOException, which includes a missing file. It returns 10 only when the node list
        /// is null.
        /// </summary>
        public int StartParserReadObjects()
        {
            try
            {
               //Init parameters
               NumDevices = 0;
               //Init 
               doc = new XmlDocument();
               // A null resolver stops Load from fetching external DTDs or entities that the file
               // references.
               doc.XmlResolver = null;
               doc.Load(FilePathName);

               //Search only "Objects"
               XmlNodeList Xn = doc.SelectNodes("//ISO15745ProfileContainer/ISO15745Profile/ProfileBody/ApplicationLayers/CANopenObjectList/CANopenObject");

               if (Xn != null)
                   return  SetObjectList(Xn);
               else
                   MessageBox.Show("No Object Find Inside the file");
                  

            }
            catch (System.Xml.XmlException e)
            {
                MessageBox.Show(e.ToString());
                return 1;

            }
            catch (System.IO.IOException e3)
            {
                MessageBox.Show(e3.ToString());
                return 2;
            }

            return 10;
        }

        public void Close()
        {
        }
        
        public int GetNumDevices()
        {
        return NumDevices;
        }

        /// <summary>
        /// Walks the nodes in order. An element without a SubNumber attribute becomes one entry
        /// with SubIndex 0. Otherwise each CANopenSubObject child becomes an entry that takes the
        /// parent's index. Only whether SubNumber is present is checked, never its value.
        /// </summary>
        public int SetObjectList (XmlNodeList ListObject)
        {
            //for debug
            int NObj = 0;
            int NSubObj = 0;
           
           try
           {

               for (int i = 0; i < ListObject.Count; ++i)
               {
                   XmlNode Xn = ListObject[i];

                   if (Xn.Attributes["SubNumber"] == null)
                   {
                       // An entry whose accessType is missing or does not begin with "rw" (for
                       // example "ro") is skipped by continue before any other attribute is read.
                       // A malformed read-only object therefore never raises an error.
                       ObjectType obj = new ObjectType();

                       //RW 
                       if (Xn.Attributes["accessType"] != null)
                           if (Xn.Attributes["accessType"].InnerText.StartsWith("rw"))
                               obj.RW = true;
                           else
                           { obj.RW = false; continue; }
                       else
                       { obj.RW = false; continue; }

                       //Index, hexadecimal with or without the 0x prefix
                       obj.Index = Convert.ToUInt16(Xn.Attributes["index"].InnerText, 16);
                       //SubIndex
                       obj.SubIndex = 0;
                       //Name
                       obj.Name = Xn.Attributes["name"].InnerText;
                       //DataType
                       if (Xn.Attributes["dataType"] != null)
                           obj.DataType = Convert.ToByte(Xn.Attributes["dataType"].InnerText, 16);

                       // objectType is parsed as decimal and is required here, while sub-objects
                       // treat it as optional. dataType is always parsed as hex: "0x0007" gives 7,
                       // and a missing dataType leaves 0. The index is hex with or without the "0x"
                       // prefix, so "0x6040" and "6040" both give 24640. Values above 0xFFFF throw
                       // OverflowException.
                       obj.StructType = Convert.ToByte(Xn.Attributes["objectType"].InnerText);
                       // actualValue is required: when it is missing, InnerText throws
                       // NullReferenceException and the parse ends with 0x8001.
                       obj.ActualValue = Xn.Attributes["actualValue"].InnerText;

                       // Entries added before a later node throws stay in the list, so a failed
                       // parse can leave a partial list.
                       ListObjFile.Add(obj);
                   }
                   else
                   {
                       // SelectNodes with a bare element name matches only direct children of this
                       // object.
                       XmlNodeList Xn_SubObj = Xn.SelectNodes("CANopenSubObject");
                       // SubIndex is the child's subIndex attribute, read as hex ("0A" gives 10),
                       // so gaps and listing order do not matter. A missing subIndex throws and
                       // ends the parse with 0x8001.
                       for (int j = 0; j < Xn_SubObj.Count; ++j)
                       {
                           XmlNode Xn_Sub = Xn_SubObj[j];
                           // Example: a parent with index "1018" and a child with subIndex "01"
                           // gives an entry with Index 4120 and SubIndex 1.
                           ObjectType obj = new ObjectType();
                           
                           //RW 
                           if (Xn_Sub.Attributes["accessType"] != null)
                               if (Xn_Sub.Attributes["accessType"].InnerText.StartsWith("rw"))
                                   obj.RW = true;
                               else
                               { obj.RW = false; continue; }
                           else
                           { obj.RW = false; continue; }
                           
                           //Index, hexadecimal with or without the 0x prefix
                           obj.Index = Convert.ToUInt16(Xn.Attributes["index"].InnerText, 16);

                           //SubIndex
                           obj.SubIndex = Convert.ToByte(Xn_Sub.Attributes["subIndex"].InnerText, 16);

                           //Name
                           obj.Name = Xn_Sub.Attributes["name"].InnerText;

                           //DataType
                           if (Xn_Sub.Attributes["dataType"] != null)
                               obj.DataType = Convert.ToByte(Xn_Sub.Attributes["dataType"].InnerText, 16);

                           // Unlike top-level objects, objectType is optional here, and StructType
                           // stays 0 when it is absent.
                           if (Xn_Sub.Attributes["objectType"] != null)
                               obj.StructType = Convert.ToByte(Xn_Sub.Attributes["objectType"].InnerText);

                           // A sub-object without actualValue aborts the whole parse, not only the
                           // current parent.
                           obj.ActualValue = Xn_Sub.Attributes["actualValue"].InnerText;

                           ListObjFile.Add(obj);
                       }
                   }
               }
               
           }
           catch (System.IO.IOException e)
           {
               MessageBox.Show("Error Parser" + e.ToString()+ " Object Number " + NObj.ToString() + " SubObject " + NSubObj.ToString());
               // IOException maps to 0x8000. The general handler below maps every other exception
               // to 0x8001, such as FormatException for non-hex text or OverflowException for a
               // value too large.
               return 0x8000;
           }

           catch (Exception e2)
           {
               MessageBox.Show("Error Parser" + e2.ToString() + " Object Number " + NObj.ToString() + " SubObject " + NSubObj.ToString());

               return 0x8001;

           }

           return 0;
        }

        public int GetNumObjectDbase()
        {
            return (ListObjFile.Count);
        }

        /// <summary>
        /// Returns null when nPos is at or past the end. A negative nPos is not checked here, so
        /// ElementAt throws ArgumentOutOfRangeException.
        /// </summary>
        public ObjectType GetObjectElement(int nPos)
        {
            if (nPos < ListObjFile.Count)
                return (ListObjFile.ElementAt(nPos));
            else
            {
                return (null);
            }

        }


    }
}
