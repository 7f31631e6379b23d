<%@ Page Language="C#" Inherits="HostPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>AE Weather (Metro)</title></head>
<body>
  <form runat="server">
    <ev:SolneNia runat="server" ID="Weather" Title="Weather" WeatherLocation="London:green;Paris:red"
      WeatherTempType="Fahrenheit" Layout="Horizontal" TileSize="150" />
  </form>
</body>
</html>
