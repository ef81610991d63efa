/*
 * Converts a list of Representatives to an XML string, and parses such a string back into a list.
 */
using System.Collections.Generic;
using Valtatia.MobileSales.Databases;

namespace Valtatia.MobileSales.InterfaceClasses
{
    public interface IXmlSerialization
    {
        string                      SerializeRepresentativesXml(List<Representatives> lstRepresentatives);
        List<Representatives>       DeserializeRepresentativesXml(string strRepresentativesXml);
    }
}
