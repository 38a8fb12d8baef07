/*
 * Static tables of model asset paths, one array per body part or weapon slot, where a part's
 * number is an index into its array. Every array starts with an empty string at index 0. The
 * head-dress, machine-gun and shotgun arrays hold only that empty entry.
 */
namespace Burst.Graphics
{
    /// <summary>
    /// 各キャラクターのパーツを識別するためのファイルID配列
    /// </summary>
    public class TBodyPartFileID
    {
        /// <summary>
        /// All the tables are static, so they are read through the class name and an instance adds
        /// nothing.
        /// </summary>
        public TBodyPartFileID(){}

        /// <summary>
        /// 頭パーツ
        /// </summary>
        public static string[] sHair = {"", "Model//Character//Hair_001", "Model//Character//testHair"};

        /// <summary>
        /// 顔パーツ
        /// </summary>
        public static string[] sHead = { "", "Model//Character//Face_001", "Model//Character//testFace" };

        /// <summary>
        /// 頭飾りパーツ
        /// </summary>
        public static string[] sHeaddress = { "" };

        /// <summary>
        /// 胴体パーツ
        /// </summary>
        public static string[] sBody = { "","Model//Character//Body_001_One_Run" ,"Model//Character//Body_001_Dual_Run" ,
                                           "Model//Character//testVC","Model//Character//Run_ShotGunUp"};
        /// <summary>
        /// ハンドガンパーツ
        /// </summary>
        public static string[] sHandGun = {"", "Model//Weapon//HG_001", "Model//Weapon//SpecialWeapon//SpecialWeapon_001", "Model//Weapon//Shotgun//ShotGun_002" };

        /// <summary>
        /// マシンガンパーツ
        /// </summary>
        public static string[] sMachineGun = {""};

        /// <summary>
        /// ショットガンパーツ
        /// </summary>
        public static string[] sShotGun = { "" };
    }
}
