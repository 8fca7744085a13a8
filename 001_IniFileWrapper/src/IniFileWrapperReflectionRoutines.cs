using IniFile;

namespace IniFileWrapper
{
}
