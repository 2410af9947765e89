namespace SoundAgent.Models
{
    public enum EnPlaySoundType
    {
        /// <summary>
        /// Зал
        /// </summary>
        Hall = 0,
        /// <summary>
        ///  Доставка
        /// </summary>
        Delivery = 1,
        /// <summary>
        /// Доставка самовывоз
        /// </summary>
        DeliverySelf = 2,
        /// <summary>
        /// Call
        /// </summary>
        Call = 3,
        /// <summary>
        /// Call coffee
        /// </summary>
        CallCoffee = 4,
        /// <summary>
        /// Call scales
        /// </summary>
        CallScales = 5,
        /// <summary>
        /// Bird
        /// </summary>
        Bird = 6,
        /// <summary>
        /// IceCreame
        /// </summary>
        IceCream = 7,
        /// <summary>
        /// Barcode error
        /// </summary>
        BarcodeError = 8,
        /// <summary>
        /// Payment error
        /// </summary>
        PaymentError = 9,
        /// <summary>
        /// Kuku
        /// </summary>
        Kuku = 10,
        /// <summary>
        /// Inventory
        /// </summary>
        Inventory = 11,
        /// <summary>
        /// Bowl
        /// </summary>
        Bowl = 12,
        /// <summary>
        /// NewTask
        /// </summary>
        NewTask = 13,
        /// <summary>
        /// CoffeeDone
        /// </summary>
        CoffeeDone = 14,
        /// <summary>
        /// AntiTheft
        /// </summary>
        AntiTheft = 15,
        /// <summary>
        /// MarkingCode
        /// </summary>
        MarkingCode = 16,
        /// <summary>
        /// CarArrived
        /// </summary>
        CarArrived = 17,
        /// <summary>
        /// NotPayed
        /// </summary>
        NotPayed = 18,
        /// <summary>
        /// Birthday 1
        /// </summary>
        Birthday1 = 19,
        /// <summary>
        /// Birthday 2
        /// </summary>
        Birthday2 = 20,
        /// <summary>
        /// Birthday 3
        /// </summary>
        Birthday3 = 21,
        /// <summary>
        /// Birthday 4
        /// </summary>
        Birthday4 = 22
    }
}
