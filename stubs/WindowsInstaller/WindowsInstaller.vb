' Stand-in for the Windows Installer COM automation interop (WindowsInstaller.Installer), which is not
' available here as an assembly: the dispatch interfaces with only the members the version tool calls,
' by their IIDs and DISPIDs. On Windows they bind to the real Windows Installer; elsewhere there is no
' COM activation, so creating the Installer fails. VB.NET because C# cannot declare the indexed
' property Record.StringData.
Imports System.Runtime.InteropServices

''' <summary>
''' Modes of Installer.OpenDatabase.
''' </summary>
Public Enum MsiOpenDatabaseMode
    msiOpenDatabaseModeReadOnly = 0
End Enum

''' <summary>
''' The Windows Installer automation object.
''' </summary>
<ComImport, Guid("000C1090-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
Public Interface Installer
    <DispId(4)>
    Function OpenDatabase(DatabasePath As String, OpenMode As Object) As Database
End Interface

''' <summary>
''' An installer database (.msi).
''' </summary>
<ComImport, Guid("000C109D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
Public Interface Database
    <DispId(3)>
    Function OpenView(Sql As String) As View
End Interface

''' <summary>
''' A query on a database.
''' </summary>
<ComImport, Guid("000C109C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
Public Interface View
    <DispId(1)>
    Sub Execute()

    <DispId(2)>
    Function Fetch() As Record
End Interface

''' <summary>
''' A row fetched from a view; fields are 1-based.
''' </summary>
<ComImport, Guid("000C1093-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
Public Interface Record
    <DispId(1)>
    ReadOnly Property StringData(Field As Integer) As String
End Interface
