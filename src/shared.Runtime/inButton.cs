// Buttons of the input map Main that show a context prompt
public enum inButton
{
    AButton,
    BButton,
    XButton,
    YButton
}
