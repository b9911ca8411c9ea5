/*
 * Holds the relative path, under the application base directory, of the file-detail configuration.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RALMETEC.Frame.Update
{
    public class Consts
    {
        public Consts()
        {
        }


        public static string FILENAME = @"control\filedetail.config";

    }
}
