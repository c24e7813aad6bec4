/*
 * Carries one Version string; null! only silences nullable-reference warnings.
 */
namespace IxnoTec.Models
{
    public class ApiSettings
    {
        public string Version { get; set; } = null!;
    }
}
