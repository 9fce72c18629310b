/*
 * View model for a progress window; the title and message start with default texts, and changes
 * notify only when the value differs.
 */
namespace Jalvivex.UI.ViewModel
{
    public class ProgressViewModel : BaseViewModel
    {
        private string _messageText = "Пожалуйста, подождите...";
        private string _title = "Обработка данных";

        public string MessageText { get => _messageText; set => SetField(ref _messageText, value); }
        public string Title { get => _title; set => SetField(ref _title, value); }
    }
}
