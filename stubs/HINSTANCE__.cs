// Stand-in for windows.h's HINSTANCE__, the opaque struct behind a module handle. UCompressBase
// keeps the handle of the loaded zlib (from NativeLibrary) as a pointer to it.
internal struct HINSTANCE__
{
}
