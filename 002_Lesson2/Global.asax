<%@ Application Inherits="Lesson2.Global" %>
