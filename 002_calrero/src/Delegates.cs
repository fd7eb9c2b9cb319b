namespace calrero
{
	/// <summary>Проверка нового текста ячейки; true - значение принимается</summary>
	public delegate bool ValidateTextDelegate(string newValue, string oldValue);

	/// <summary>Проверка нового числа ячейки; true - значение принимается</summary>
	public delegate bool ValidateNumberDelegate(int newValue, int oldValue);

	/// <summary>Сообщение о ходе длительной операции</summary>
	public delegate void ProjectCallback(string message);
}
