/*
 * Writes any object to the console as indented XML between two blank lines; a null object prints
 * only the blank lines.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
	
namespace ClientApplication
{
	public sealed class Util
	{
		private Util()
		{
		}

    	public static void ShowMe(object resource)
		{
			Console.WriteLine();						
            if(resource != null)
            {
                XmlTextWriter writer = new XmlTextWriter(Console.Out);
                writer.Formatting=Formatting.Indented;
                // The serializer uses the runtime type, so derived members are included.
                XmlSerializer serializer = new XmlSerializer(resource.GetType());
                serializer.Serialize(writer,resource);
            }
			Console.WriteLine();
        }
	}
}
