namespace SoundAgent.Models {


    /// <summary>
    /// Состояние послания
    /// </summary>
    public enum SendState
    {
        /// <summary>
        /// Успешная отправка
        /// </summary>
        Success = 0,
        /// <summary>
        /// Пришел объект с результатом
        /// </summary>
        Object = 1,
        /// <summary>
        /// Проблемы со соединением
        /// </summary>
        Connection = 2
    }
}
