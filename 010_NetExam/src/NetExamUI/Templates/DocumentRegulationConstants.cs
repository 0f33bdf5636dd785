/*
 * Exposes one shared, writable static field naming the active document regulation.
 */
namespace Dorleria.NetExam.Templates
{
    public static class DocumentRegulationConstants
    {
        public static DocumentRegulation ActiveRegulation = DocumentRegulation.ESeptember2022;
    }
}
