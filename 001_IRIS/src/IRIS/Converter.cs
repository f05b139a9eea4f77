using System;
using System.Globalization;
using System.Windows.Data;

namespace IRIS;

/// <summary>
/// Shows a value one lower than stored. ConvertBack adds the one back, so the pair round-trips.
/// </summary>
public class UstAdd1Converter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value converts to 0, so it displays as -1. A non-numeric string throws.
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) - 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) + 1;
    }
}

/// <summary>
/// The reverse of UstAdd1Converter: stored zero-based, shown one-based.
/// </summary>
public class Sub1Converter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) + 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) - 1;
    }
}

/// <summary>
/// Like UstAdd1Converter, but clamped so the display never goes below 0.
/// </summary>
public class UstAdd1Converter2 : IValueConverter
{
    /// <summary>
    ///     Метод для обработки Binding при загрузке
    /// </summary>
    /// <param name="value">Данные</param>
    /// <param name="targetType">Тип целевого свойства привязки данных</param>
    /// <param name="parameter">Параметры</param>
    /// <param name="culture">Культура свойства привязки данных</param>
    /// <returns>Данные после преобразования</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var answer = System.Convert.ToInt32(value, CultureInfo.InvariantCulture) - 1;
        // A stored 0 or negative value shows as 0.
        if (answer < 0) answer = 0;
        return answer;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var answer = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        // An input of 0 or below writes back 0, not 1, so a stored 0 survives a round trip.
        if (answer <= 0) return 0;

        return answer + 1;
    }
}

/// <summary>
/// Maps a bit flag to the index of its lowest set bit, ignoring bit 0. For example, 8 gives 3.
/// </summary>
public class ResetSelectBoxConverter : IValueConverter
{
    /// <summary>
    ///     Метод для обработки Binding при чтении свойства
    /// </summary>
    /// <param name="value">Данные</param>
    /// <param name="targetType">Тип целевого свойства привязки данных</param>
    /// <param name="parameter">Параметры</param>
    /// <param name="culture">Культура свойства привязки данных</param>
    /// <returns>Данные после преобразования</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var val = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        var mask = 1;
        var answer = 0;
        // Bit 0 is cleared, so 0 and 1 both give index 0.
        val &= ~mask;

        for (var i = 0; i < sizeof(int) * 8; ++i)
        {
            if ((val & (1 << i)) == 0)
                continue;

            answer = i;
            break;
        }

        return answer;
    }

    /// <summary>
    ///     Метод для обработки Binding при записи свойства
    /// </summary>
    /// <param name="value">Данные</param>
    /// <param name="targetType">Тип целевого свойства привязки данных</param>
    /// <param name="parameter">Параметры</param>
    /// <param name="culture">Культура свойства привязки данных</param>
    /// <returns>Данные после преобразования</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var val = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        var answer = 0;
        // Index 0 gives 0 rather than 1. C# masks the shift count to 5 bits, so 32 gives 1.
        if (val != 0) answer = 1 << val;

        return answer;
    }
}

/// <summary>
/// Shows the opposite of a bool, both ways: checked where the value is false.
/// </summary>
public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !(bool)value;
    }
}
