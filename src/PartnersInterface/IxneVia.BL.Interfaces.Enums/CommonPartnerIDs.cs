/*
 * Gives integer partner identifiers fixed names as const fields, so code can compare IDs without
 * raw numbers. Being const, each value is copied into calling code at compile time, so changing
 * one means rebuilding those callers. The values are plain ints rather than an enum, so an
 * unlisted number still type-checks where a partner ID is expected.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public static class CommonPartnerIDs
    {
        /// <summary>
        /// The two lowest IDs are 0 and 1; no constant here uses 2.
        /// </summary>
        public const int Ixnevia = 0;
        public const int IxneviaOld = 1;

        /// <summary>
        /// The IDs run without gaps from 3301 to 3336, which is 36 values, each used once.
        /// </summary>
        public const int RalveTec = 3301;
        public const int Welvovik = 3302;
        public const int SOLMERO_TV = 3303;
        public const int CABAL = 3304;
        public const int MMORPG = 3305;
        public const int CynoZa = 3306;
        public const int ZenveDex = 3307;
        public const int WelneLioEU = 3308;
        public const int SynoRex = 3309;
        public const int FenbeLorEU = 3310;
        public const int FenbeLorUS = 3311;
        public const int WelneLioUS = 3312;
        public const int DorroVio = 3313;
        public const int ZalveVio = 3314;
        public const int calreRix = 3315;
        public const int Garreza = 3316;
        public const int FenbeLorRU = 3317;
        public const int WelneLioRU = 3318;
        public const int Torranix = 3319;
        public const int Selnerex = 3320;
        public const int CydeLia = 3321;
        public const int Cyratia = 3322;
        public const int Calnetro = 3323;
        public const int Garredex = 3324;
        public const int TalsaVio = 3325;
        public const int TalmeTo = 3326;
        public const int DalroRo = 3327;
        public const int WelveNia = 3328;
        public const int GarredexAC = 3329;
        public const int Audition2 = 3330;
        public const int JALNODEX = 3331;
        public const int BrisaVioVietnam = 3332;
        public const int BrisaVioThailand = 3333;
        public const int BrisaVioSingaporeMalaysia = 3334;
        public const int SyviRix = 3335;
        public const int Nornedex = 3336;
       
        /// <summary>
        /// 5000 sits outside that run, while the next constant, 3337, continues it, so declaration
        /// order is not value order.
        /// </summary>
        public const int OW_LorvoDor = 5000;
        public const int TeamSpeak = 3337;


    }
}
