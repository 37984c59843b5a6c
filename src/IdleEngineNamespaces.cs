namespace IdleEngine.Assets
{
}

namespace IdleEngine.BattleCore
{
}

namespace IdleEngine.Config
{
}

namespace IdleEngine.Configs
{
}

namespace IdleEngine.Constants
{
}

namespace IdleEngine.DataTypes
{
}

namespace IdleEngine.Enums
{
}

namespace IdleEngine.Extensions
{
}

namespace IdleEngine.Graphics
{
}

namespace IdleEngine.Manager
{
}

namespace IdleEngine.Managers.Event
{
}

namespace IdleEngine.Modules.Util
{
}

namespace IdleEngine.Nodes
{
}

namespace IdleEngine.UI
{
}

namespace IdleEngine.Utils
{
}

namespace IdleEngine.Widgets
{
}
