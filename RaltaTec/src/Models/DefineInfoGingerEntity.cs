using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
}
