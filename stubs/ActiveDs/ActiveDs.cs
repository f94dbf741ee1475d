// Stands in for the ActiveDs COM interop: the Active DS type library's IADs and IADsContainer,
// with only the members the IIS 6 code calls. Both are dual interfaces; they are declared here
// as dispatch interfaces with the type library's DispIds, so that leaving out the other
// members keeps every call right.
using System.Runtime.InteropServices;

namespace ActiveDs
{
    [ComImport]
    [Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADs
    {
        [DispId(2)]
        string Name { get; }

        [DispId(9)]
        void SetInfo();

        [DispId(10)]
        object Get(string bstrName);

        [DispId(11)]
        void Put(string bstrName, object vProp);
    }

    [ComImport]
    [Guid("001677D0-FD16-11CE-ABC4-02608C9E7553")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsContainer
    {
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Create(string ClassName, string RelativeName);

        [DispId(7)]
        void Delete(string bstrClassName, string bstrRelativeName);
    }
}
