using System;

namespace JalriZo.iCalendar
{
	/**************************************************************************/
	/***** Класс: исключения проверки
	/**************************************************************************/

	public class ValidationException : Exception
	{
		/// <summary>
		/// Конструктор, не создает сообщение
		/// </summary>

		public ValidationException()
		{}

		/// <summary>
		/// Конструктор, создает сообщение с текстом переданного параметра
		/// </summary>

		public ValidationException(string message) : base (message)
		{ }
	}
}
