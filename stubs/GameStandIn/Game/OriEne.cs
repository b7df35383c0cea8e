// Stand-in for the game's enemies (OriEne): each can be dead or alive.
using UnityEngine;

namespace OriEne
{
    public class EnemyBase : MonoBehaviour
    {
        public bool isDead;
    }

    public class EnemyNormalBase : EnemyBase
    {
        public bool IsDead() => isDead;
    }

    public class EneShootingBase : EnemyBase
    {
        public bool IsDead => isDead;
    }

    public class EneAmidakujiMech : EnemyNormalBase { }
    public class EneCaterpillarMecha : EnemyNormalBase { }
    public class EneScorpionMecha : EnemyNormalBase { }
    public class EneBarrelThrower : EnemyNormalBase { }
    public class EneCrawlton : EnemyNormalBase { }
    public class EneEggRobo01 : EnemyNormalBase { }
    public class EneFlyThorn02 : EnemyNormalBase { }
    public class EneFlyThorn03 : EnemyNormalBase { }
    public class EneFlyThorn : EnemyNormalBase { }
    public class EneJellyfishMecha : EnemyNormalBase { }
    public class EneKangaclanga : EnemyNormalBase { }
    public class EneMantisMecha : EnemyNormalBase { }
    public class EnePiranhaMecha02 : EnemyNormalBase { }
    public class EneBatBrain : EnemyNormalBase { }
    public class EneGanigani : EnemyNormalBase { }
    public class EneWatermelonMecha : EnemyNormalBase { }
}
