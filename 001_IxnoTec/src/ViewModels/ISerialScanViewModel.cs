/*
 * Exposes two observable serial lists, scanned items and invalid scanned items, kept separate for
 * binding.
 */
using JsonDataClass.V2;
using System.Collections.ObjectModel;

namespace IxnoTec.ViewModels
{
    public interface ISerialScanViewModel
    {
        ObservableCollection<JsonSerial> ObservableScannedItems { get; }
        ObservableCollection<JsonSerial> ObservableInvalidScannedItems { get; }
    }
}
