/*
 * Internal enum telling apart two garment kinds: clothes and pants.
 */
namespace MoxiSdkW {
    internal enum MoxiType {
        Clothes,        // 衣服
        Pants,          // 褲子
    }
}
